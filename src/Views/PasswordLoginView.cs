/*
 * Shows a login form and, when Login is tapped, runs a chain of HTTP calls on one HttpClient. The
 * calls are a password token request, a user lookup by name, impersonation setup for the returned
 * employee ID, and a QR code fetch. Any exception stops the chain, and the click handler shows it
 * in an alert. On success the coordinator swaps to the device registration view model and hands it
 * the QR text.
 */
using Newtonsoft.Json;
using MivoTro.Controls.Stackem;
using MivoTro.ViewFactory;
using MivoTro.ViewModels;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace MivoTro.Views
{
	public class PasswordLoginView : BasePage
	{
		private readonly INavigationCoordinator _navigationCoordinator;
		private TextEntryStackem uxUserId;
		private TextEntryStackem uxPassword;
		private ActivityIndicator uxActivity;
		private Button uxLogin;
		/// <summary>
		/// SERVER_HOST and SERVER_PORT are constants, so their values are fixed at compile time and
		/// declaring them below this field does not matter.
		/// </summary>
		private static readonly Uri APIURL = new Uri(string.Format("https://{0}:{1}", SERVER_HOST, SERVER_PORT));
		private const string SERVER_HOST = "10.14.248.39";
		private const ushort SERVER_PORT = 8500;

		public PasswordLoginView(INavigationCoordinator navigationCoordinator)
		{
			_navigationCoordinator = navigationCoordinator;
			// There is one column, and the spare height splits 20:80 between the empty row 0 and
			// the activity row 3, while the fields and button take their natural heights.
			Grid grid = new Grid
			{
				ColumnDefinitions =
				{
					new ColumnDefinition { Width = new GridLength(100, GridUnitType.Star) }
				},
				RowDefinitions =
				{
					new RowDefinition { Height = new GridLength (20, GridUnitType.Star) },
					new RowDefinition { Height = GridLength.Auto },
					new RowDefinition { Height = GridLength.Auto },
					new RowDefinition { Height = new GridLength (80, GridUnitType.Star) },
					new RowDefinition { Height = GridLength.Auto }
				}
			};

			grid.Children.Add(uxUserId = new TextEntryStackem { Caption = "User ID", EntryAutomationId = "uxUserId" }, 0, 1);
			grid.Children.Add(uxPassword = new TextEntryStackem { Caption = "Password", EntryAutomationId = "uxPassword", IsPassword = true }, 0, 2);
			grid.Children.Add(uxActivity = new ActivityIndicator { HorizontalOptions = LayoutOptions.Fill, VerticalOptions = LayoutOptions.Fill }, 0, 3);
			grid.Children.Add(uxLogin = new Button { Text = "Login", AutomationId = "uxLogin" }, 0, 4);
			uxLogin.Clicked += UxLogin_Clicked;
			Content = grid;
		}

		private async void UxLogin_Clicked(object sender, EventArgs e)
		{
			try
			{
				// The indicator stays up across every awaited call in Login and is hidden in
				// finally, whether the login succeeds or fails.
				uxActivity.IsRunning = uxActivity.IsVisible = true;
				await Login();
			}
			catch (Exception ex)
			{
				// ex.Message covers the HttpRequestException from EnsureSuccessStatusCode as well
				// as network and JSON failures.
				await DisplayAlert("Fail", "Failed to login." + Environment.NewLine + Environment.NewLine + ex.Message, "OK");
			}
			finally
			{
				uxActivity.IsRunning = uxActivity.IsVisible = false;
			}
		}

		private async Task Login()
		{
			string userName = uxUserId.Text;
			string password = uxPassword.Text;
			using (HttpClient client = new HttpClient())
			{
				client.BaseAddress = APIURL;

				// Get authorization token
				using (var request = new HttpRequestMessage(HttpMethod.Post, "token"))
				{
					// The array form keeps both "scope" pairs, so two scope fields are sent.
					request.Content = new FormUrlEncodedContent(new[] {
						new KeyValuePair<string, string>("grant_type", "password"),
						new KeyValuePair<string, string>("username", userName),
						new KeyValuePair<string, string>("password", password),
						new KeyValuePair<string, string>("scope", "2"),
						new KeyValuePair<string, string>("scope", "true portalType=SS")
					});
					using (var response = await client.SendAsync(request))
					{
						// Only the status is checked here; a failure throws and skips every later
						// call.
						response.EnsureSuccessStatusCode();
					}
				}

				// If the body deserializes to null, the next line throws and the click handler
				// reports it.
				DtoUserInfo userInfo = await GetUserInfo(client, userName);
				await Impersonate(client, userInfo.employeeID);

				string qrCodeText = await GetQRCodeString(client);

				RegisterDeviceViewModel vm = await _navigationCoordinator.SwapAsync<RegisterDeviceViewModel>(true);
				// The body is read as raw text, so a JSON string arrives quoted; trimming turns
				// "\"abc\"" into abc.
				vm.SetQRCodeText(qrCodeText.Trim(new[] { '"' }));
			}
		}

		private async Task<DtoUserInfo> GetUserInfo(HttpClient client, string userName)
		{
			// Escaping keeps a name with spaces or slashes inside one path segment, so "a b"
			// becomes a%20b.
			string uri = $"api/userInfo/GetUserInfoByUserName/{Uri.EscapeDataString(userName)}";
			using (var response = await client.GetAsync(uri))
			{
				response.EnsureSuccessStatusCode();
				return JsonConvert.DeserializeObject<DtoUserInfo>(await response.Content.ReadAsStringAsync());
			}
		}

		private async Task Impersonate(HttpClient client, int employeeId)
		{
			string url = $"api/Impersonation/prepareImpersonation/{employeeId}";
			// The POST carries no body; the employee ID travels in the path.
			using (var response = await client.PostAsync(url, null))
			{
				response.EnsureSuccessStatusCode();
			}
		}

		private async Task<string> GetQRCodeString(HttpClient client)
		{
			string uri = "api/mobile/GetMobileQRCodeString/";
			using (var response = await client.GetAsync(uri))
			{
				response.EnsureSuccessStatusCode();
				return await response.Content.ReadAsStringAsync();
			}
		}

		/// <summary>
		/// Of these fields, this view reads only employeeID.
		/// </summary>
		private class DtoUserInfo
		{
			public int id { get; set; }
			public string userName { get; set; }
			public int entityID { get; set; }
			public string entityName { get; set; }
			public int employeeID { get; set; }
			public string initials { get; set; }
			public string firstName { get; set; }
			public string lastName { get; set; }
			public string title { get; set; }
		}
	}
}
