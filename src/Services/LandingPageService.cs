/*
 * Holds the pages a user may pick as the page shown after login, decides which one to open for the
 * active session, and requires terms acceptance before a session becomes active. Options are
 * registered once in the constructor, keyed by the view model's full type name, and the session
 * stores the chosen key. Login checks terms agreement first and runs the continuation only after
 * consent. Navigation falls back to the first accessible option, or to the session list or intro
 * page when there is no active session.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MivoTro.Enums;
using MivoTro.Interfaces;
using MivoTro.ViewFactory;
using MivoTro.ViewModels;

namespace MivoTro.Services
{
	public class LandingPageService : ILandingPageService
	{
		private readonly INavigationCoordinator _navigationCoordinator;
		private readonly ISessionService _sessionService;
		private readonly IPayslipService _payslipService;
		private readonly IDataStore _dataStore;

		public LandingPageService(INavigationCoordinator navigationCoordinator, ISessionService sessionService, IPayslipService payslipService, IDataStore datastore)
		{
			_navigationCoordinator = navigationCoordinator;
			_sessionService = sessionService;
			_payslipService = payslipService;
			_dataStore = datastore;

			// Leave and My Details have no accessibility getter, so they are always accessible and
			// a fallback option always exists.
			RegisterSelectableLandingPage<LeaveHistoryViewModel>("Leave");
			RegisterSelectableLandingPage<MyDetailsViewModel>("My Details");
			// Missing payslip rights count as None, so Payslips is offered only when the rights
			// include Read.
			RegisterSelectableLandingPage<PayslipHistoryViewModel>("Payslips", isAccessibleGetter: () => _payslipService.GetAccessRights().GetValueOrDefault(AccessRightFlags.None).HasFlag(AccessRightFlags.Read));
		}

		public ILandingPageOptionInfo SelectedLandingPageOption
		{
			get
			{
				// The preference is used only if non-blank, registered and accessible; otherwise
				// the first accessible option is returned.
				var selectedOption = _sessionService.ActiveSession?.PreferredLandingPage;

				if (!string.IsNullOrWhiteSpace(selectedOption) && _selectableLandingPageLut.ContainsKey(selectedOption) && _selectableLandingPageLut[selectedOption].IsAccessible)
				{
					return _selectableLandingPageLut[selectedOption];
				}

				return GetFirstAccessibleOption();
			}
			// Stores the option's full type name; a null value or any other option type clears the
			// preference, and with no active session the value is ignored.
			set
			{
				var activeSession = _sessionService.ActiveSession;
				if (activeSession != null)
				{
					var optionInfo = value as LandingPageOptionInfo;
					activeSession.PreferredLandingPage = optionInfo?.Type?.FullName;
					_sessionService.UpdateActiveSession();
				}
			}
		}

		/// <summary>
		/// Keyed by view model full type name, the same string kept in the session's preferred
		/// landing page.
		/// </summary>
		private Dictionary<string, LandingPageOptionInfo> _selectableLandingPageLut = new Dictionary<string, LandingPageOptionInfo>();

		public IEnumerable<ILandingPageOptionInfo> GetSelectableLandingPageOptions()
		{
			return _selectableLandingPageLut.Values.Where(option => option.IsAccessible);
		}

		/// <summary>
		/// When terms are not yet agreed, the method returns as soon as the legal page is shown;
		/// the session is marked agreed, activated and continued only inside the consent callback.
		/// </summary>
		public async Task LoginSessionAndContinueWithAsync(string sessionId, Func<Task> onLogedIn)
		{
			if (_sessionService.IsSessionAgreedOnTnc(sessionId))
			{
				_sessionService.SetActiveSessionId(sessionId);
				await onLogedIn();
				return;
			}

			var tncVM = await _navigationCoordinator.PushAsync<LegalUpdatesViewModel>();
			if (tncVM != null)
			{
				tncVM.UserName = _sessionService.GetSessionUserName(sessionId);
				tncVM.RequireUserConsent(async () =>
				{
					_sessionService.MarkSessionAgreedOnTnc(sessionId);
					_sessionService.SetActiveSessionId(sessionId);
					await onLogedIn();
				});
				return;
			}

			// A null result from PushAsync leads to setting the legal page through SetAsync
			// instead.
			tncVM = await _navigationCoordinator.SetAsync<LegalUpdatesViewModel>();
			tncVM.UserName = _sessionService.GetSessionUserName(sessionId);
			tncVM.RequireUserConsent(async () =>
			{
				_sessionService.MarkSessionAgreedOnTnc(sessionId);
				_sessionService.SetActiveSessionId(sessionId);
				await onLogedIn();
			});
		}

		public Task LoginSessionAndNavigateToLandingPageAsync(string sessionId)
		{
			return LoginSessionAndContinueWithAsync(sessionId, NavigateToLandingPageAsync);
		}

		public async Task NavigateToLandingPageAsync()
		{
			if (_sessionService.ActiveSession != null)
			{
				// Casting the getter's result; it is null only if no option is accessible.
				var landingPageAction = SelectedLandingPageOption as LandingPageOptionInfo;
				if (landingPageAction != null)
				{
					if (!landingPageAction.IsAccessible)
					{
						landingPageAction = GetFirstAccessibleOption();
					}
					await landingPageAction.NavigateAsync();
					return;
				}
			}

			// No active session, or no usable option: show the session list when any session
			// exists, else the intro page.
			if (_dataStore.GetAllSessionCount() > 0)
			{
				await _navigationCoordinator.SetAsync<SessionViewModel>();
			}
			else
			{
				await _navigationCoordinator.SetAsync<IntroViewModel>();
			}
		}

		private LandingPageOptionInfo GetFirstAccessibleOption()
		{
			// Picks the first accessible entry in the dictionary's enumeration order.
			return _selectableLandingPageLut.Values.FirstOrDefault(option => option.IsAccessible);
		}

		private void RegisterSelectableLandingPage<TViewModel>(string text, Func<bool> isAccessibleGetter = null) where TViewModel : class, IViewModel
		{
			var viewModelType = typeof(TViewModel);
			var optionInfo = new LandingPageOptionInfo(viewModelType, text, async () =>
			{
				await _navigationCoordinator.SetAsync<TViewModel>();
			}, isAccessibleGetter);
			// Dictionary.Add throws if the same view model type is registered twice.
			_selectableLandingPageLut.Add(viewModelType.FullName, optionInfo);
		}

		/// <summary>
		/// IsAccessible runs the getter on every read, so rights such as Payslips are checked live;
		/// a null getter means always accessible.
		/// </summary>
		private class LandingPageOptionInfo : ILandingPageOptionInfo
		{
			private Func<Task> _navigationAction;
			private Func<bool> _isAccessibleGetter;

			public Type Type { get; private set; }
			public string Text { get; private set; }
			public bool IsAccessible
			{
				get { return _isAccessibleGetter(); }
			}

			public LandingPageOptionInfo(Type type, string text, Func<Task> navigateAction, Func<bool> isAccessibleGetter)
			{
				Type = type;
				Text = text;
				_navigationAction = navigateAction;
				_isAccessibleGetter = isAccessibleGetter ?? (() => true);
			}

			public async Task NavigateAsync()
			{
				await _navigationAction();
			}
		}
	}
}
