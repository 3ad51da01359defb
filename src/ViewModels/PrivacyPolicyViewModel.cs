/*
 * Drives a privacy-policy screen that can hold the user until they agree or disagree. In the
 * constructor the page gets an HTML source that redirects to the policy. RequireUserConsent then
 * stores two callbacks, sets the button labels and starts a per-second countdown. The countdown
 * writes the remaining seconds into AgreeText and sets AllowProceed only when it reaches zero. The
 * agree and disagree commands just invoke the stored callbacks, so the caller owns what each
 * choice does, while a separate command opens the policy through Device.OpenUri.
 */
namespace MivoTro.ViewModels
{
    using System;
    using System.Threading.Tasks;

    using MivoTro.Interfaces;
    using MivoTro.ViewFactory;

    using Xamarin.Forms;

    public class PrivacyPolicyViewModel : BaseViewModel, IViewModel
    {
        #region Fields

        /// <summary>
        /// Seconds left before agreeing is allowed. StartCountdown decrements this field in place.
        /// </summary>
        private int _countdownDelay;
        private Action _disagreeAction;
        private Action _agreeAction;

        /// <summary>
        /// Set once in the constructor; the private setter keeps it from being replaced outside the
        /// class.
        /// </summary>
        private WebViewSource _privacyPolicySource;
        private string _disagreeText;
        private string _agreeText;
        private bool _userConsentRequired;
        private bool _allowProceed;
        #endregion

        #region Properties

        public WebViewSource PrivacyPolicySource
        {
            get { return this._privacyPolicySource; }
            private set { this.SetProperty(ref this._privacyPolicySource, value, nameof(PrivacyPolicySource)); }
        }

        public string DisagreeText
        {
            get { return this._disagreeText; }
            private set { this.SetProperty(ref this._disagreeText, value, nameof(DisagreeText)); }
        }

        public string AgreeText
        {
            get { return this._agreeText; }
            private set { this.SetProperty(ref this._agreeText, value, nameof(AgreeText)); }
        }

        public bool UserConsentRequired
        {
            get { return this._userConsentRequired; }
            private set { this.SetProperty(ref this._userConsentRequired, value, nameof(UserConsentRequired)); }
        }

        public bool AllowProceed
        {
            get { return this._allowProceed; }
            private set { this.SetProperty(ref this._allowProceed, value, nameof(AllowProceed)); }
        }

        public System.Windows.Input.ICommand ViewPrivacyPolicyCommand
        {
            get;
            private set;
        }

        public System.Windows.Input.ICommand DisagreeCommand
        {
            get;
            private set;
        }

        public System.Windows.Input.ICommand AgreeCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// Base label for the agree button. The countdown appends the remaining seconds to it and
        /// restores it when done.
        /// </summary>
        private String _agreeBaseText = string.Empty;
        #endregion

        #region Constructor

        public PrivacyPolicyViewModel(
            IConfigurationStore configurationStore,
            INavigationCoordinator navigationCoordinator)
            : base(configurationStore, navigationCoordinator)
        {
            this.Title = "Privacy Policy";

            // Zero-second meta refresh to the policy page, with a visible link and loading note as
            // a fallback.
            this.PrivacyPolicySource = new HtmlWebViewSource { Html = "<html><head><meta http-equiv=\"refresh\" content=\"0; URL = 'https://www.vendor.example/privacy-policy#primary-content'\" /></head><body><br/><p>Loading...</p><p><a href=\"https://www.vendor.example/privacy-policy\" target=\"_blank\">https://www.vendor.example/privacy-policy</a></p><p>Please wait...</p></body></html>" };

            this.ViewPrivacyPolicyCommand = new Command(this.ViewPrivacyPolicy);
            this.DisagreeCommand = new Command(this.DisagreeAction);
            this.AgreeCommand = new Command(this.AgreeAction);
        }
        #endregion

        #region Methods

        /// <summary>
        /// Stores the callbacks and labels, marks consent as required and starts the countdown.
        /// AllowProceed stays false until the countdown ends, and no code in this class sets it
        /// back to false afterwards.
        /// </summary>
        public void RequireUserConsent(int secondsDelay, Action onDisagree, Action onAgree)
        {
            this._countdownDelay = secondsDelay;
            this._agreeBaseText = "I Agree";
            this._disagreeAction = onDisagree;
            this._agreeAction = onAgree;

            this.DisagreeText = "I Disagree";
            this.AgreeText = this._agreeBaseText;
            this.UserConsentRequired = true;

            this.StartCountdown();
        }

        #endregion

        #region Commands

        /// <summary>
        /// Example: secondsDelay 3 shows "I Agree (3)", "(2)" and "(1)" one second apart, then
        /// plain "I Agree" with AllowProceed true about three seconds in. A value of 0 or less
        /// skips the loop and allows proceeding at once. Because this is async void, the first
        /// counted label is set before RequireUserConsent returns.
        /// </summary>
        private async void StartCountdown()
        {
            while (this._countdownDelay > 0)
            {
                this.AgreeText = $"{this._agreeBaseText} ({this._countdownDelay})";
                await Task.Delay(1000);
                this._countdownDelay--;
            }
            this.AgreeText = this._agreeBaseText;
            this.AllowProceed = true;
        }

        private async void ViewPrivacyPolicy()
        {
            // Opens the policy address through Device.OpenUri, unlike the embedded source set in
            // the constructor.
            await this.GuardExceptionAsync(() => Device.OpenUri(new Uri("https://www.vendor.example/privacy-policy")));
        }

        /// <summary>
        /// Uses a null-conditional invoke, so before RequireUserConsent both the agree and disagree
        /// commands do nothing.
        /// </summary>
        private void DisagreeAction()
        {
            this._disagreeAction?.Invoke();
        }

        private void AgreeAction()
        {
            this._agreeAction?.Invoke();
        }

        #endregion

        #region Interface implementations

        public string GetTitle()
        {
            return this.Title;
        }

        public void Init()
        {
        }

        public void NavigatedTo(object stateObject)
        {
        }

        public void NavigatingTo(object stateObject)
        {
        }

        #endregion
    }
}
