/*
 * Backs the device registration screen. It holds the registration info from a scanned QR code,
 * shows the company and user names from it, and registers the session once the privacy box is
 * ticked. CanProceed is derived from GettingServerInfo, IsRegistering and IsTncAgreed and is
 * recomputed when any of them changes. Registration info arrives through SetRegistrationInfo or
 * SetQRCodeText, both of which are ignored while registering. RegisterDevice checks the phone
 * permission and agreement, registers through ISessionService, records the agreement and an
 * analytics event, waits through a TimeStaller, and then hands off to the landing page service.
 */
namespace MivoTro.ViewModels
{
    using System;
    using System.Threading;
    using System.Windows.Input;

    using Plugin.Permissions;
    using Plugin.Permissions.Abstractions;

    using MivoTro.Exceptions;
    using MivoTro.Interfaces;
    using MivoTro.Utility;
    using MivoTro.ViewFactory;

    using Xamarin.Forms;

    using Permission = Plugin.Permissions.Abstractions.Permission;

    public class RegisterDeviceViewModel : BaseViewModel, IViewModel
    {
        #region Fields

        private readonly ILandingPageService _landingPageService;

        private readonly ISessionService _sessionService;

        private readonly IAnalyticEvents _analytic;

        /// <summary>
        /// Null until one of the two setters stores a value. RegisterDevice does nothing while it
        /// is null.
        /// </summary>
        private ISessionRegistrationInfo _registrationInfo;

        private string _userName;

        private string _companyName;

        private bool _canProceed;

        /// <summary>
        /// True while registration info is being applied, which keeps CanProceed false.
        /// </summary>
        private bool _gettingServerInfo;

        private bool _isRegistering;

        /// <summary>
        /// The only one of the three flags with a public setter, so the view can change it.
        /// </summary>
        private bool _isTncAgreed;
        #endregion

        #region Properties

        public System.Windows.Input.ICommand RegisterCommand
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

        public string UserName
        {
            get { return this._userName; }
            private set { this.SetProperty(ref this._userName, value, nameof(UserName)); }
        }

        public string CompanyName
        {
            get { return this._companyName; }
            private set { this.SetProperty(ref this._companyName, value, nameof(CompanyName)); }
        }

        /// <summary>
        /// Never set directly; only UpdateCanProceedFlag writes it.
        /// </summary>
        public bool CanProceed
        {
            get { return this._canProceed; }
            private set { this.SetProperty(ref this._canProceed, value, nameof(CanProceed)); }
        }

        public bool GettingServerInfo
        {
            get { return this._gettingServerInfo; }
            private set
            {
                // UpdateCanProceedFlag runs only when SetProperty returns true, the same pattern
                // used by IsRegistering and IsTncAgreed.
                if (this.SetProperty(ref this._gettingServerInfo, value, nameof(GettingServerInfo)))
                {
                    this.UpdateCanProceedFlag();
                }
            }
        }

        public bool IsRegistering
        {
            get { return this._isRegistering; }
            private set
            {
                if (this.SetProperty(ref this._isRegistering, value, nameof(IsRegistering)))
                {
                    this.UpdateCanProceedFlag();
                }
            }
        }

        public bool IsTncAgreed
        {
            get { return this._isTncAgreed; }
            set
            {
                if (this.SetProperty(ref this._isTncAgreed, value, nameof(IsTncAgreed)))
                {
                    this.UpdateCanProceedFlag();
                }
            }
        }
        #endregion

        #region Constructor

        public RegisterDeviceViewModel(
            IConfigurationStore configurationStore,
            INavigationCoordinator navigationCoordinator,
            ILandingPageService landingPageService,
            ISessionService sessionService,
            IAnalyticEvents analytic)
            : base(configurationStore, navigationCoordinator)
        {
            this.Title = "Register Device";
            this._landingPageService = landingPageService;
            this._sessionService = sessionService;
            this._analytic = analytic;

            // Built without a canExecute, so the command can run whatever CanProceed says;
            // RegisterDevice does its own checks.
            this.RegisterCommand = new Command(this.RegisterDevice);

            this.ViewPrivacyPolicyCommand = new Command(this.ViewPrivacyPolicy);
            this.ViewTermsOfUseCommand = new Command(this.ViewTermsOfUse);
        }
        #endregion

        #region Methods

        /// <summary>
        /// GettingServerInfo is set around the assignment, and the finally clears it on every path,
        /// including the early return on null. A null argument clears any earlier info, so
        /// RegisterDevice then does nothing, but the names already shown stay as they were.
        /// </summary>
        public async void SetRegistrationInfo(ISessionRegistrationInfo registrationInfo)
        {
            // Ignored during registration so the stored info is not replaced while a session is
            // being registered.
            if (this.IsRegistering) return;

            try
            {
                this.GettingServerInfo = true;

                this._registrationInfo = registrationInfo;
                if (this._registrationInfo == null) return;

                this.CompanyName = this._registrationInfo.CompanyName;
                this.UserName = this._registrationInfo.UserName;
            }
            catch (Exception ex)
            {
                // On an exception the message is shown and this page is popped.
                await this.NotifyOperationFailed(null, ex.Message);
                await this.NavigationCoordinator.PopAsync();
            }
            finally
            {
                this.GettingServerInfo = false;
            }
        }

        /// <summary>
        /// Same flow as SetRegistrationInfo, but it parses the text itself; text that yields no
        /// info shows "Invalid QR Code." and pops the page.
        /// </summary>
        public async void SetQRCodeText(string qrCodeText)
        {
            if (this.IsRegistering) return;

            try
            {
                this.GettingServerInfo = true;

                this._registrationInfo = this._sessionService.RetrieveRegistrationInfo(qrCodeText);

                if (this._registrationInfo == null)
                {
                    await this.NotifyOperationFailed(null, "Invalid QR Code.");
                    await this.NavigationCoordinator.PopAsync();
                    return;
                }

                this.CompanyName = this._registrationInfo.CompanyName;
                this.UserName = this._registrationInfo.UserName;
            }
            catch (Exception ex)
            {
                await this.NotifyOperationFailed(null, ex.Message);
                await this.NavigationCoordinator.PopAsync();
            }
            finally
            {
                this.GettingServerInfo = false;
            }
        }
        #endregion

        #region Commands

        private async void RegisterDevice()
        {
            await this.GuardExceptionAsync(
                async () =>
                    {
                        // Checks the phone permission first and asks through
                        // Utility.Permission.Checker only when it is not granted. If it is still
                        // not granted, the command returns without a message.
                        var status = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Phone);
                        if (status != PermissionStatus.Granted)
                        {
                            status = await Utility.Permission.Checker(Permission.Phone);
                        }

                        if (status != PermissionStatus.Granted)
                        {
                            return;
                        }

                        // Without registration info, the tap does nothing.
                        if (this._registrationInfo != null)
                        {
                            // The command has no canExecute, so this check is what stops
                            // registration while the box is unticked.
                            if (!this.IsTncAgreed)
                            {
                                await
                                    this.NotifyOperationFailed(
                                        "Privacy Policy Notice",
                                        "Please acknowledge you have read and understand our Privacy Policy by ticking on the check-box below.");
                                return;
                            }

                            // Created before IsRegistering is set. Both the success path and the
                            // general failure path await WaitMinimumDurationAsync(2500) on it
                            // before clearing IsRegistering.
                            var staller = new TimeStaller();
                            try
                            {
                                this.IsRegistering = true;

                                var session = await this._sessionService.RegisterSessionAsync(default(CancellationToken), this._registrationInfo);
                                // The agreement is recorded against the new session's Id, and only
                                // after RegisterSessionAsync has returned.
                                this._sessionService.MarkSessionAgreedOnTnc(session.Id);
                                this._analytic.RegisterSession(this._registrationInfo);
                                await staller.WaitMinimumDurationAsync(2500);
                                // Cleared before navigating, so CanProceed is recomputed before
                                // the landing page service runs.
                                this.IsRegistering = false;

                                await this._landingPageService.NavigateToLandingPageAsync();
                            }
                            catch (InvalidSessionException ex)
                            {
                                // An InvalidSessionException skips the minimum wait and goes to
                                // HandleInvalidSessionExceptionAsync; the finally still clears
                                // IsRegistering.
                                await this.HandleInvalidSessionExceptionAsync(ex);
                            }
                            catch
                            {
                                // Any other failure waits the same minimum, clears the flag and
                                // rethrows to the enclosing GuardExceptionAsync.
                                await staller.WaitMinimumDurationAsync(2500);
                                this.IsRegistering = false;
                                throw;
                            }
                            finally
                            {
                                // Runs on every exit, including the InvalidSessionException path,
                                // which does not clear the flag itself.
                                this.IsRegistering = false;
                            }
                        }
                    });
        }

        private async void ViewPrivacyPolicy()
        {
            await this.GuardExceptionAsync(
                () =>
                    {
                        // The HTML is a zero-second meta refresh to the policy page, with a
                        // fallback link and loading note.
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
                        // Like the privacy view, but the refresh target is an embedded online
                        // viewer for the terms PDF.
                        var generalWebViewModel = new GeneralWebViewModel(this.ConfigurationStore, this.NavigationCoordinator)
                        {
                            Title = "Terms & Conditions",
                            // hacky way of bypassing web view navigation security which blocked PDF files
                            WebSource = new HtmlWebViewSource { Html = @"<html><head><meta http-equiv=""refresh"" content=""0; URL = 'https://docs.google.com/gview?url=https://www.vendor.example/terms-and-conditions.pdf&embedded=true'"" /></head><body><p>Loading...</p><p><a href=""https://docs.google.com/gview?url=https://www.vendor.example/terms-and-conditions.pdf&embedded=true"" target=""_blank"">https://www.vendor.example/terms-and-conditions.pdf</a></p><p>Please wait...</p></body></html>" }
                        };

                        this.NavigationCoordinator.PushAsync(generalWebViewModel);
                    });
        }

        /// <summary>
        /// Example: IsTncAgreed true with IsRegistering and GettingServerInfo both false gives
        /// true; unticking the box or starting a registration gives false. It is called from each
        /// of the three flag setters, so CanProceed follows their latest values.
        /// </summary>
        private void UpdateCanProceedFlag()
        {
            this.CanProceed = !this.IsRegistering && !this.GettingServerInfo && this.IsTncAgreed;
        }
        #endregion

        #region Interface implementations

        /// <summary>
        /// Returns the title set in the constructor.
        /// </summary>
        public string GetTitle()
        {
            return Title;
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
