/*
 * Backs the preferences screen. Init loads the selectable landing pages and restores the saved
 * choice, reads the local PIN state and starts a server version check; changing
 * SelectedLandingPage writes it back to the landing page service and persists the configuration
 * store. IsLocalPinEnable follows the local PIN service's change event and drives
 * LocalPinDescription. The PDF password option is enabled from the connected server's version,
 * which is read immediately or, when that fails, once the server reports it is online. Four
 * commands open the local PIN, PDF password, privacy and terms pages, each wrapped in one shared
 * ReentrantPreventer and in GuardExceptionAsync.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using MivoTro.EventArguments;
using MivoTro.Utility;

using System.Windows.Input;
using MivoTro.Interfaces;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ZXing;
using ZXing.Net.Mobile.Forms;
using MivoTro.Exceptions;
using MivoTro.ViewFactory;
using MivoTro.Core;
using Xamarin.Forms;

namespace MivoTro.ViewModels
{
    public class PreferenceViewModel : BaseViewModel, IViewModel
    {
        /// <summary>
        /// Empty until a server version is read, and set back to empty when the server returns no
        /// version.
        /// </summary>
        private string _hostVersion = string.Empty;
        private string _appVersion = string.Empty;

        /// <summary>
        /// Interface of accessing the landing page options.
        /// </summary>
        private ILandingPageService _landingPageService;

        /// <summary>
        /// The interface of launching session configuration workflow.
        /// </summary>
        private ISessionService _sessionService;

        /// <summary>
        /// The interface that handles the local PIN saving, updating, and clearing.
        /// </summary>
        private ILocalPinService _localPinService;

        /// <summary>
        /// Collections of the selectable landing page options.
        /// </summary>
        private IEnumerable<ILandingPageOptionInfo> _landingPageOptions;

        /// <summary>
        /// The landing page option user currently selects.
        /// </summary>
        private ILandingPageOptionInfo _selectedLandingPage;

        /// <summary>
        /// Whether the local PIN for UI navigation has been enabled.
        /// </summary>
        private bool _isLocalPinEnable;

        /// <summary>
        /// The descriptive text in the PIN item.
        /// </summary>
        private string _localPinDescription;

        /// <summary>
        /// Whether the view model should expose the option to enable/disable PDF password,
        /// according to whether the server version is newer or equal to 17.2.2.
        /// </summary>
        private bool _isPdfPasswordEnable;

        /// <summary>
        /// Collections of the landing page options user can select as default.
        /// </summary>
        public System.Collections.IEnumerable LandingPageOptions
        {
            get
            {
                return _landingPageOptions;
            }
            set
            {
                // Explicit cast: a bound value that is not an IEnumerable<ILandingPageOptionInfo>
                // throws InvalidCastException, while null passes through.
                SetProperty(ref _landingPageOptions,
                            (IEnumerable<ILandingPageOptionInfo>) value);
            }
        }

        /// <summary>
        /// The landing page option the user currently selects.
        /// </summary>
        public object SelectedLandingPage
        {
            get
            {
                return _selectedLandingPage;
            }
            set
            {
                // Assigning the value already held reports no change and skips the write. Because
                // the field starts null, the first non-null assignment from Init writes back and
                // persists the saved option once.
                bool exposedPropertyChanged = SetProperty(ref _selectedLandingPage,
                                                          (ILandingPageOptionInfo) value);
                if (exposedPropertyChanged)
                {
                    _landingPageService.SelectedLandingPageOption = _selectedLandingPage;
                    ConfigurationStore.PersistStore();
                }
            }
        }
        /// <summary>
        /// The command of going to the Local PIN workflow.
        /// </summary>
        public ICommand LocalPinCommand { get; private set; }

        /// <summary>
        /// The command of going to the PDF PIN workflow.
        /// </summary>
        public ICommand PdfPinCommand { get; private set; }

        /// <summary>
        /// The command of the Privacy Policy menu item.
        /// </summary>
        public ICommand ViewPrivacyPolicyCommand { get; private set; }

        /// <summary>
        /// The command of the Terms of Use menu item.
        /// </summary>
        public ICommand ViewTermsOfUseCommand { get; private set; }

        /// <summary>
        /// Whether the local PIN for UI navigation has been enabled.
        /// </summary>
        public bool IsLocalPinEnable
        {
            get
            {
                return _isLocalPinEnable;
            }

            set
            {
                // Any change, whether from the UI binding or from the service event, recomputes
                // the description.
                var exposedPropertyChanged = SetProperty(ref _isLocalPinEnable, value);
                if (exposedPropertyChanged)
                {
                    SetLocalPinDescription();
                }
            }
        }

        /// <summary>
        /// The descriptive text in the PIN item.
        /// </summary>
        public string LocalPinDescription
        {
            get
            {
                return _localPinDescription;
            }

            set
            {
                SetProperty(ref _localPinDescription, value);
            }
        }

        public bool IsPdfPasswordEnable
        {
            get
            {
                return _isPdfPasswordEnable;
            }

            set
            {
                SetProperty(ref _isPdfPasswordEnable, value);
            }
        }

        /// <summary>
        /// The version of the host app.
        /// </summary>
        public string HostVersion
        {
            get
            {
                return _hostVersion;
            }

            set
            {
                SetProperty(ref _hostVersion, value);
            }
        }

        /// <summary>
        /// The version of this app.
        /// </summary>
        public string AppVersion
        {
            get
            {
                return _appVersion;
            }

            set
            {
                SetProperty(ref _appVersion, value);
            }
        }

        public PreferenceViewModel(IConfigurationStore configurationStore,
                                   INavigationCoordinator navigationCoordinator,
                                   ILandingPageService landingPageService,
                                   ISessionService sessionService,
                                   ILocalPinService localPinService)
            : base(configurationStore, navigationCoordinator)
        {
            _landingPageService = landingPageService;
            _sessionService = sessionService;
            _localPinService = localPinService;

            // Keeps IsLocalPinEnable in step with the service whenever the active session's PIN
            // state changes.
            _localPinService.ActiveSessionPinEnableChanged += LocalPinStatusEventChanged;

            Title = "Preferences";

            // One preventer is shared by all four commands, so whatever guard GuardAsync applies
            // covers them as a group rather than each command separately.
            var commandPreventer = new ReentrantPreventer();

            LocalPinCommand = new Command(async () => await commandPreventer.GuardAsync(LocalPinSetup));
            PdfPinCommand = new Command(async () => await commandPreventer.GuardAsync(PdfPinSetup));
            ViewPrivacyPolicyCommand = new Command(async () => await commandPreventer.GuardAsync(ViewPrivacyPolicy));
            ViewTermsOfUseCommand = new Command(async () => await commandPreventer.GuardAsync(ViewTermsOfUse));
        }

        /// <summary>
        /// Also used by LocalPinSetup, which wraps it in GuardExceptionAsync.
        /// </summary>
        public async Task NavigateToLocalPinSettingAsync()
        {
            await NavigationCoordinator.PushAsync<LocalPinSettingViewModel>();
        }

        private void LocalPinStatusEventChanged(object sender, EventArgs e)
        {
            IsLocalPinEnable = _localPinService.IsActiveSessionPinEnabled;
        }

        private void SetLocalPinDescription()
        {
            if (IsLocalPinEnable)
            {
                LocalPinDescription = "Your session is protected by PIN.";
            }
            else
            {
                LocalPinDescription = "Protect your session with PIN.";
            }
        }

        private async Task LocalPinSetup()
        {
            await GuardExceptionAsync(async () =>
            {
                await NavigateToLocalPinSettingAsync();
            });
        }

        private async Task PdfPinSetup()
        {
            await GuardExceptionAsync(async () =>
            {
                IUserDialogs dialogs = UserDialogs.Instance;
                PromptResult promptResult = await dialogs.PromptAsync(
                    new PromptConfig
                    {
                        CancelText = "Cancel",
                        Title = "Password Required",
                        Message = "We need to verify your identity again before continuing." +
                                      Environment.NewLine + Environment.NewLine +
                                      "Enter your payroll web password." +
                                      Environment.NewLine +
                                      "(Live connection is required)",
                        OkText = "Confirm",
                        InputType = InputType.Password
                    },
                    CancellationToken.None);

                // Cancelling the prompt ends the workflow without re-authenticating.
                if (promptResult.Ok)
                {
                    // The token source is tied to the progress dialog's cancel button, which lets
                    // the user abort re-authentication.
                    using (var cancelSource = new CancellationTokenSource())
                    {
                        var config = new ProgressDialogConfig
                        {
                            Title = "Authenticating your identity...",
                            OnCancel = cancelSource.Cancel,
                            MaskType = MaskType.Black
                        };

                        if (Device.RuntimePlatform == Device.Android)
                        {
                            config.CancelText = Environment.NewLine + Environment.NewLine + "Cancel";
                        }
                        else
                        {
                            config.CancelText = "Cancel";
                        }

                        // The progress dialog stays open until the whole try block finishes,
                        // including the push of the PDF password page.
                        using (UserDialogs.Instance.Progress(config))
                        {
                            try
                            {
                                // Failures other than the handled cancellation propagate out of
                                // this lambda to GuardExceptionAsync.
                                await _sessionService.ReAuthenticateActiveSession(
                                        cancelSource.Token,
                                        promptResult.Text);

                                // Only successful re-authentication can direct to PDF PIN settings.
                                // Unsuccessful or aborted re-authentication remains at the current page.
                                if (!cancelSource.IsCancellationRequested)
                                {
                                    await NavigationCoordinator.PushAsync<PdfPasswordViewModel>();
                                }
                            }
                            // Catch cancel exception only, and still block invalid session exception.
                            catch (TaskCanceledException)
                            {
                                // A TaskCanceledException raised while the token is not cancelled
                                // did not come from the dialog and is rethrown; one caused by the
                                // dialog's cancel is swallowed and leaves the user on this page.
                                if (cancelSource.IsCancellationRequested)
                                {
                                    // Ignore the exception if it is due to user cancellation.
                                }
                                else
                                {
                                    throw;
                                }
                            }
                        }
                    }
                }
            });
        }

        public async Task ViewPrivacyPolicy()
        {
            await GuardExceptionAsync(async () =>
            {
                // The view model is built here and handed to PushAsync so that its Title and
                // WebSource are set before the page shows.
                var vm = new GeneralWebViewModel(ConfigurationStore, NavigationCoordinator);
                vm.Title = "Privacy Policy";
                string url = "https://www.vendor.example/company/privacy-policy-and-cookies#primary-content";
                string linkUrl = "https://www.vendor.example/company/privacy-policy-and-cookies";

                // The page redirects at once through a zero-delay meta refresh and shows the
                // address as a link while the target loads.
                vm.WebSource = new HtmlWebViewSource
                {
                    Html = "<html>" +
                                "<head>" +
                                    "<meta http-equiv=\"refresh\" content=\"0; URL = '" +
                                        url + "'\" />" +
                                "</head>" +
                                "<body>" +
                                    "<br/>" +
                                    "<p>Loading...</p>" +
                                    "<p><a href=\"" + linkUrl + "\" target=\"_blank\">" +
                                        linkUrl + "</a></p>" +
                                    "<p>Please wait...</p>" +
                                "</body>" +
                            "</html>"
                };
                await NavigationCoordinator.PushAsync<GeneralWebViewModel>(vm);
            });
        }

        public async Task ViewTermsOfUse()
        {
            await GuardExceptionAsync(async () =>
            {
                var vm = new GeneralWebViewModel(ConfigurationStore, NavigationCoordinator);
                vm.Title = "Terms & Conditions";
                // The refresh target wraps the PDF in an online document viewer. documentUrl is
                // only the visible link text, while the link itself opens the wrapped viewer
                // address.
                string url = @"https://docs.google.com/gview?url=https://www.vendor.example/~/media/group/files/products/global-app-terms-and-conditions.pdf&embedded=true";
                string documentUrl = "https://www.vendor.example/~/media/group/files/products/global-app-terms-and-conditions.pdf";

                vm.WebSource = new HtmlWebViewSource
                {
                    Html = "<html>" +
                                "<head>" +
                                    "<meta http-equiv=\"refresh\" content=\"0; URL = '" +
                                        url + "'\" />" +
                                "</head>" +
                                "<body>" +
                                    "<p>Loading...</p>" +
                                    "<p><a href=\"" + url + "\" target=\"_blank\">" +
                                        documentUrl + "</a></p>" +
                                    "<p>Please wait...</p>" +
                                "</body>" +
                            "</html>"
                };
                await NavigationCoordinator.PushAsync<GeneralWebViewModel>(vm);
            });
        }

        public void NavigatedTo(object stateObject)
        {
        }

        public string GetTitle()
        {
            return Title;
        }

        public void Init()
        {
            // Materialised with ToArray so the bound list is read from the service once.
            LandingPageOptions = _landingPageService.GetSelectableLandingPageOptions().ToArray();

            var oldSelection = _landingPageService.SelectedLandingPageOption;
            // Goes through the property setter, so a non-null saved option is persisted again,
            // because the backing field starts null.
            SelectedLandingPage = oldSelection;

            // In case the saved landing page is invalid, select the first instead.
            if (SelectedLandingPage == null)
            {
                // When the option list is empty, FirstOrDefault gives null, nothing is selected
                // and nothing is persisted; otherwise the first option becomes the saved default
                // through the setter.
                SelectedLandingPage = _landingPageOptions.FirstOrDefault();
            }

            IsLocalPinEnable = _localPinService.IsActiveSessionPinEnabled;

            AppVersion = GlobalInfo.Version.ToString();
            // Needed when IsLocalPinEnable stayed at its default false, because the setter only
            // updates the description when the value changes.
            SetLocalPinDescription();
            // Not awaited because it is async void, so Init returns before the server version is
            // known.
            UpdatePdfPasswordEnableFlag();
        }

        /// <summary>
        /// Either sets the PDF option from the current server version or, when no version can be
        /// read, hooks ServerOnline so the read is retried later.
        /// </summary>
        private async void UpdatePdfPasswordEnableFlag()
        {
            await GuardExceptionAsync(async () =>
                {
                    try
                    {
                        Version connectedVersion = await _sessionService.ActiveSession.ServerConnectionInformant.
                                                                         GetVersionAsync(CancellationToken.None);
                        // A null version clears HostVersion, leaves IsPdfPasswordEnable as it was,
                        // and falls through to the ServerOnline subscription.
                        if (connectedVersion != null)
                        {
                            HostVersion = connectedVersion.ToString();
                            // Worked cases: 17.2.2 and 17.3 enable the option, while 17.2.1 and
                            // 17.2 do not, because an unset build component compares lower than 2.
                            IsPdfPasswordEnable = connectedVersion >= new Version(17, 2, 2);
                            return;
                        }
                        else
                        {
                            HostVersion = string.Empty;
                        }
                    }
                    catch (InvalidSessionException)
                    {
                        // An invalid session is passed on to GuardExceptionAsync; any other
                        // failure is treated as offline and falls through to the subscription.
                        throw;
                    }
                    catch
                    {
                        // Offline or disconnected.
                    }

                    // Reached only when no version was obtained; the handler below retries the
                    // read on the next online notification.
                    _sessionService.ActiveSession.ServerConnectionInformant.ServerOnline += ServerConnectionInformant_ServerOnline;
                });
        }

        /// <summary>
        /// Retries the version read on each online notification until one succeeds, then detaches
        /// itself. A null result or any exception leaves it attached for the next notification.
        /// </summary>
        private async void ServerConnectionInformant_ServerOnline(object sender, ServerConnectionEventArgs e)
        {
            Version connectedVersion;

            try
            {
                connectedVersion = await _sessionService.ActiveSession.ServerConnectionInformant.
                                                         GetVersionAsync(CancellationToken.None);
                if (connectedVersion != null)
                {
                    _sessionService.ActiveSession.ServerConnectionInformant.ServerOnline -= ServerConnectionInformant_ServerOnline;
                    // Property updates are posted to the main thread rather than made on the
                    // thread that raised the event.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        HostVersion = connectedVersion.ToString();
                        IsPdfPasswordEnable = connectedVersion >= new Version(17, 2, 2);
                    });
                }
            }
            catch
            {
            }

            
        }

        public void NavigatingTo(object stateObject)
        {
        }
    }
}
