/*
 * Supplies the shared state and error handling that the app's view models build on: a bindable
 * title, subtitle, icon and loading and validity flags, plus injected services. A handler object
 * registered through SetActiveHandler receives prompts and success or failure notices, each found
 * by casting it to the matching interface. GuardExceptionAsync runs an action or task and turns
 * any failure into a user-facing message, a session removal or a return to the landing page.
 * Failure messages reach the user only while this view model is the navigation coordinator's
 * active one.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Input;
using MivoTro.Constants;
using MivoTro.Exceptions;
using MivoTro.Interfaces;
using MivoTro.ViewFactory;
using Xamarin.Forms;

namespace MivoTro.ViewModels
{
    public class BaseViewModel : ViewModel, INotifyPropertyChanged
    {
        private bool _isLoading;
        private bool _isPopulated;
        private bool _isValid;
        private string _icon;

        /// <summary>
        /// Title and subtitle start as empty strings, while the icon starts null.
        /// </summary>
        private string _title = string.Empty;
        private string _subTitle = string.Empty;

        /// <summary>
        /// Held as object and cast on each use to IAlertBoolPrompter or a listener interface; a
        /// handler lacking that interface makes the call a no-op, except in NotifyOperationFailed,
        /// which throws.
        /// </summary>
        private object _activeHandler;
        protected IConfigurationStore ConfigurationStore { get; private set; }
        public INavigationCoordinator NavigationCoordinator { get; private set; }
        public ISessionService SessionService { get; set; }
        public ILandingPageService LandingPageService { get; set; }
        public IAnalyticService AnalyticService { get; set; }

        public ICommand PreferencesCommand { get; protected set; }
        public ICommand BaseSaveCommand { get; set; }
        public ICommand BaseCancelCommand { get; set; }

	    public virtual bool HideToolbar => false;
	    
		public BaseViewModel(IConfigurationStore configurationStore, INavigationCoordinator navigationCoordinator)
		{
			ConfigurationStore = configurationStore;
			NavigationCoordinator = navigationCoordinator;
		}

	    public string Title
		{
			get { return _title; }
			set { SetProperty(ref _title, value); }
		}

		public bool IsLoading
		{
			get { return _isLoading; }
			set { SetProperty(ref _isLoading, value); }
		}

		public virtual bool IsPopulated
		{
			get { return _isPopulated; }
			set { SetProperty(ref _isPopulated, value); }
		}

		public virtual bool IsValid
		{
			get { return _isValid; }
			set { SetProperty(ref _isValid, value); }
		}

		public string Subtitle
		{
			get { return _subTitle; }
			set { SetProperty(ref _subTitle, value); }
		}

		public string Icon
		{
			get { return _icon; }
			set { SetProperty(ref _icon, value); }
		}

	    internal void SetActiveHandler(object handler)
	    {
			_activeHandler = handler;
	    }

		/// <summary>
		/// Popsup an alert with a boolean return.
		/// </summary>
		/// <param name="title">The title of the popup.</param>
		/// <param name="message">The message or result of the popup.</param>
		/// <param name="accept">The confirmation button.</param>
		/// <param name="cancel">The cancel button.</param>
		public async Task<bool> PromptAlert(string title, string message, string accept, string cancel)
	    {
		    // With no handler set, or one that is not a prompter, the prompt falls back to a
		    // completed false result.
		    var alert = _activeHandler as IAlertBoolPrompter;
		    bool? response = await (alert?.PromptAlert(title, message, accept, cancel) ?? Task.FromResult(false));
		    
		    // Only an explicit true counts; both null and false return false.
		    return response == true ? true : false;
	    }

	    protected async Task NotifyOperationSucceeded(string operationName, string operationMessage, params object[] operationArguments)
	    {
		    var listener = _activeHandler as IViewModelOperationSucceededListener;
		    // With no success listener this completes at once and nothing is reported.
		    await (listener?.OnViewModelOperationSucceeded(operationName, operationMessage, operationArguments) ?? GlobalConstant.CompletedTask);
	    }

		protected async Task NotifyOperationFailed(string operationName, string operationMessage, params object[] operationArguments)
		{
			var listener = _activeHandler as IViewModelOperationFailedListener;
			// Unlike the success path, a missing failure listener is not silent: the failure is
			// raised as a ViewModelOperationException carrying this view model's type, the message
			// and the arguments.
			if (listener == null)
				throw new ViewModelOperationException(GetType(), operationName, operationMessage, operationArguments);

			await listener.OnViewModelOperationFailed(operationName, operationMessage, operationArguments);
		}

		// wraps the method in a task to await and guard from exceptions
		protected Task GuardExceptionAsync(Action method)
		{
			// Adapts a synchronous action to the task overload; the lambda runs inside that
			// overload's await, so exceptions from the action reach the same catch blocks.
			return GuardExceptionAsync(() =>
			{
				method();
				return GlobalConstant.CompletedTask;
			});
		}

		// guard exceptions in awaiting task
		protected async Task GuardExceptionAsync(Func<Task> asyncMethod)
		{
			try
			{
				await asyncMethod();
			}
			catch (InvalidSessionException ex)
			{
				// The message is shown before any cleanup, so it still reaches the user when there
				// is no session to remove.
				await HandleInvalidSessionExceptionAsync(ex);

				// deactivate session
				if (SessionService == null || SessionService.ActiveSession == null || string.IsNullOrEmpty(SessionService.ActiveSession.Id))
					return;

				// Drops the active session by its id before sending the user back to the landing
				// page.
				SessionService.RemoveSession(SessionService.ActiveSession.Id);

				// go to landing page
				await LandingPageService.NavigateToLandingPageAsync();
			}
			catch (TaskCanceledException)
			{
				// an observable task was cancelled, just ignore and do not inform the user about it
			}
			catch (AggregateException ex)
			{
				// Only the first inner exception is reported; any others in the aggregate are not
				// shown.
				await HandleExceptionAsync(ex.InnerExceptions.First());
			}
			catch (Exception ex)
			{
				await HandleExceptionAsync(ex);
			}
		}

		protected async Task HandleInvalidSessionExceptionAsync(InvalidSessionException ex)
		{
			var message = new StringBuilder();

			// A permission denial gets a one-line message; any other invalid session gets two
			// lines separated by a blank line.
			if (ex.IsUnauthorized)
			{
				message.Append("Contact your admin to request permission to use this service.");
			}
			else
			{
				message.AppendLine("Session has expired or device has been deregistered.");
				message.AppendLine();
				message.Append("Please register your device again.");
			}

			await DisplayFailMessage("Un-authorized access.", message.ToString());
		}

		private async Task HandleExceptionAsync(Exception ex)
		{
			// The web exception may sit anywhere in the inner-exception chain, so a wrapped
			// network failure still gets the connection message.
			var webException = TryGetWebException(ex);
			if (webException != null)
			{
				await DisplayFailMessage("Connection Problem", "Unable to reach the server. Please check your network connection.");
			}
		    else if (ex is IncompatibleHostVersionException)
			{
                // A version mismatch is matched only on the outer exception; after its message the
                // active session id is cleared and the user returns to the landing page.
                await DisplayFailMessage(null, ex.Message);

			    SessionService.SetActiveSessionId(null);

				// go to landing page
				await LandingPageService.NavigateToLandingPageAsync();
			}
			else
			{
				// Only null reference failures are logged to analytics, but every failure in this
				// branch still shows its own message with no title.
				var exception = ex as NullReferenceException;
				if (exception != null)
					AnalyticService.Log(exception.ToString());
				await DisplayFailMessage(null, ex.Message);
			}
		}

		private async Task DisplayFailMessage(string operationName, string operationMessage, params object[] operationArguments)
		{
			// Messages are dropped while another view model is active. Callers pass a title in the
			// operationName slot, and a missing listener is silent here.
			if (NavigationCoordinator.ActiveViewModel == this)
			{
				var failListener = _activeHandler as IViewModelOperationFailedListener;
				await (failListener?.OnViewModelOperationFailed(operationName, operationMessage, operationArguments) ?? GlobalConstant.CompletedTask);
			}
		}

		/// <summary>
		/// Returns the first WebException found along the InnerException chain, or null. An
		/// exception wrapping an IOException that wraps a WebException returns on the third pass.
		/// ex must not be null, because the loop reads InnerException before any null check.
		/// </summary>
		protected WebException TryGetWebException(Exception ex)
		{
			do
			{
				if (ex is WebException)
					return (WebException)ex;

				ex = ex.InnerException;
			}
			while (ex != null);

			return null;
		}

		public virtual void Appearing()
		{
			// Broadcasts EnteredView with this view model as sender; an override must call the
			// base to keep that message.
			MessagingCenter.Send<BaseViewModel>(this, "EnteredView");
		}

		/// <summary>
		/// Empty lifecycle and validation hooks for derived view models to override.
		/// </summary>
		public virtual void BeforeAppearing()
		{
			
		}

		public virtual void Disappearing()
		{
		}	

		public virtual void Validate()
		{
		}
    }
}
