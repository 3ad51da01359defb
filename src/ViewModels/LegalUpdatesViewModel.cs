/*
 * Backs a screen that shows legal updates and asks the user to agree. It exposes a user name and a
 * consent flag for binding, plus three commands. The agree command calls whatever action a caller
 * registered through RequireUserConsent, so the caller decides what agreeing does; until then,
 * agreeing does nothing. Each of the two view commands builds a GeneralWebViewModel whose HTML
 * source redirects at once to a hosted document, and pushes it onto the navigation coordinator.
 * The IViewModel members return the title and otherwise do nothing.
 */
namespace MivoTro.ViewModels
{
    using System;

    using MivoTro.Interfaces;
    using MivoTro.ViewFactory;

    using Xamarin.Forms;

    public class LegalUpdatesViewModel : BaseViewModel, IViewModel
    {
        #region Fields

        private readonly ISessionService _sessionService;

        /// <summary>
        /// Set only by RequireUserConsent. It stays null until then, and AgreeAction skips the call
        /// while it is null.
        /// </summary>
        private Action _agreeAction;

        private string _userName;
        private bool _userConsentRequired;
        #endregion

        #region Properties

        public string UserName
        {
            get { return this._userName; }
            // Goes through the base SetProperty with the property's own name, so bound views can
            // follow the change.
            set { this.SetProperty(ref this._userName, value, nameof(UserName)); }
        }

        public bool UserConsentRequired
        {
            get { return this._userConsentRequired; }
            set { this.SetProperty(ref this._userConsentRequired, value, nameof(UserConsentRequired)); }
        }

        public System.Windows.Input.ICommand AgreeCommand
        {
            get;
            private set;
        }

        public System.Windows.Input.ICommand ViewPrivacyPolicyCommand
        {
            get;
            private set;
        }

        public System.Windows.Input.ICommand ViewTermsOfUseCommand
        {
            get;
            private set;
        }
        #endregion

        #region Constructor

        public LegalUpdatesViewModel(
            IConfigurationStore configurationStore,
            INavigationCoordinator navigationCoordinator,
            ISessionService sessionService)
            : base(configurationStore, navigationCoordinator)
        {
            // This is the value GetTitle hands back to the navigation layer.
            this.Title = "Legal Updates";
            this._sessionService = sessionService;

            this.ViewPrivacyPolicyCommand = new Command(this.ViewPrivacyPolicy);
            this.ViewTermsOfUseCommand = new Command(this.ViewTermsOfUse);
            // All three commands wrap async void methods, so Command's execute returns before the
            // awaited work inside them has finished.
            this.AgreeCommand = new Command(this.AgreeAction);
        }
        #endregion

        #region Methods

        private async void AgreeAction()
        {
            // Running the callback through GuardExceptionAsync puts its failures on the same path
            // as the two view commands in this class.
            await this.GuardExceptionAsync(
                () =>
                    {
                        this._agreeAction?.Invoke();
                    });
        }

        /// <summary>
        /// Registers the action AgreeCommand will run. A later call replaces the earlier action,
        /// and passing null makes agreeing a no-op again.
        /// </summary>
        public void RequireUserConsent(Action onAgree)
        {
            this._agreeAction = onAgree;
        }
        #endregion

        #region Commands

        private async void ViewPrivacyPolicy()
        {
            await this.GuardExceptionAsync(
                () =>
                    {
                        // Each tap builds a new GeneralWebViewModel that shares this view model's
                        // configuration store and navigation coordinator. Its HTML uses a
                        // zero-second meta refresh to move to the policy page, and shows a link
                        // and a loading note in case the redirect does not happen.
                        var generalWebViewModel = new GeneralWebViewModel(this.ConfigurationStore, this.NavigationCoordinator)
                        {
                            Title = "Privacy Policy",
                            WebSource = new HtmlWebViewSource { Html = "<html><head><meta http-equiv=\"refresh\" content=\"0; URL = 'https://www.vendor.example/privacy-policy#primary-content'\" /></head><body><br/><p>Loading...</p><p><a href=\"https://www.vendor.example/privacy-policy\" target=\"_blank\">https://www.vendor.example/privacy-policy</a></p><p>Please wait...</p></body></html>" }
                        };

                        this.NavigationCoordinator.PushAsync(generalWebViewModel);
                    });
        }

        private async void ViewTermsOfUse()
        {
            await this.GuardExceptionAsync(
                () =>
                    {
                        // Same pattern as ViewPrivacyPolicy, except the refresh target wraps the
                        // terms PDF in an embedded online document viewer, so the web view loads a
                        // viewer page and not the PDF file itself.
                        var generalWebViewModel = new GeneralWebViewModel(this.ConfigurationStore, this.NavigationCoordinator)
                        {
                            Title = "Terms & Conditions",
                            // hacky way of bypassing web view navigation security which blocked PDF files
                            WebSource = new HtmlWebViewSource { Html = @"<html><head><meta http-equiv=""refresh"" content=""0; URL = 'https://docs.google.com/gview?url=https://www.vendor.example/terms-and-conditions.pdf&embedded=true'"" /></head><body><p>Loading...</p><p><a href=""https://docs.google.com/gview?url=https://www.vendor.example/terms-and-conditions.pdf&embedded=true"" target=""_blank"">https://www.vendor.example/terms-and-conditions.pdf</a></p><p>Please wait...</p></body></html>" }
                        };
                        this.NavigationCoordinator.PushAsync(generalWebViewModel);
                    });
        }
        #endregion

        #region Interface implementations

        /// <summary>
        /// Returns the Title set in the constructor.
        /// </summary>
        public string GetTitle()
        {
            return this.Title;
        }

        /// <summary>
        /// Init and both navigation hooks are empty, so showing this page runs no extra setup here.
        /// </summary>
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
