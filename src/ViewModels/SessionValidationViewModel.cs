/*
 * Runs the screen that checks a saved session before logging into it, using either the local PIN
 * or the device's biometrics. The caller must call SetSessionId first. That call stores the id,
 * works out whether biometrics can be offered and which icon and prompt text to use, loads the
 * photo and greeting, and starts a biometric attempt at once. Both the PIN path and the biometric
 * path end by handing the session id to the landing page service to log in and navigate. A
 * biometric hardware or configuration failure clears the session's fingerprint enrollment and
 * recomputes availability, which leaves only the PIN path. The forgot-password path checks the
 * payroll web password against the server before it opens the local PIN settings.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;

using Xamarin.Forms;

using Acr.UserDialogs;

using MivoTro.Core;
using MivoTro.Models;
using MivoTro.Exceptions;
using MivoTro.Interfaces;
using MivoTro.ViewFactory;
using MivoTro.ExtensionMethods;

using MivoTro.Controls.ApolloStyle;

namespace MivoTro.ViewModels
{
    public class SessionValidationViewModel : BaseViewModel, IViewModel
    {
        #region Properties

        /// <summary>
        /// Set only by SetSessionId, which rejects null and empty ids. Until that call, every
        /// command and lookup runs with a null id.
        /// </summary>
        public string SessionId { get; private set; }

        public string Greetings
        {
            get { return _greetings; }
            set
            { SetProperty(ref _greetings, value); }
        }

        /// <summary>
        /// Starts as string.Empty, so pressing the PIN command before typing anything shows the
        /// blank-PIN message rather than the length message.
        /// </summary>
        public string Pin
        {
            get { return _pin; }
            set
            { SetProperty(ref _pin, value); }
        }

        public ImageSource EmployeePhoto
        {
            get
            { return _employeePhoto; }
            set
            { SetProperty(ref _employeePhoto, value); }
        }

        /// <summary>
        /// True only when the session is enrolled for fingerprint and the biometrics service
        /// reports itself available. It is recomputed in UpdateIsFingerprintAvailableStatus after
        /// each enrollment change.
        /// </summary>
        public bool IsFingerprintAvailable
        {
            get
            { return _isFingerprintAvailable; }
            set
            { SetProperty(ref _isFingerprintAvailable, value); }
        }

        /// <summary>
        /// Starts as the green fingerprint icon from the field initializer. It changes to the face
        /// id icon only when the enabled biometric type is FaceRecognition.
        /// </summary>
        public ImageSource BiometricIcon
        {
            get { return _biometricIcon; }
            set { SetProperty(ref _biometricIcon, value); }
        }
        #endregion

        #region Commands
        public ICommand ProceedPinLoginCommand { get; private set; }
        public ICommand ProceedFingerprintLoginCommand { get; private set; }
        public ICommand ChangeSessionCommand { get; private set; }
        public ICommand ForgotPasswordCommand { get; private set; }
        #endregion

        #region Private Variables
        private readonly string _fingerprintEvalMsg =
            "Please scan your fingerprint to proceed.";

        private readonly string _faceRecognitionEvalMsg =
            "Please perform face id recognition to proceed.";

        /// <summary>
        /// One instance is shared by all four commands, so each command's GuardAsync call goes
        /// through the same guard object.
        /// </summary>
        readonly ReentrantPreventer _commandPreventer = new ReentrantPreventer();

        private readonly IBiometricsService _biometricsService;
        private readonly ILocalPinService _localPinService;
        private readonly ISessionService _sessionService;
        private readonly IDataStore _dataStore;
        private readonly ILandingPageService _landingPageService;

        private string _pin = string.Empty;
        /// <summary>
        /// Both fields are filled only by the switch in UpdateIsFingerprintAvailableStatus. If the
        /// enabled type is neither Fingerprint nor FaceRecognition, they keep their earlier values,
        /// which start as null.
        /// </summary>
        private string _biometricDesc;
        private string _biometricEvalMsg;
        private string _greetings;
        private ImageSource _employeePhoto;
        private bool _isFingerprintAvailable;
        /// <summary>
        /// Backing value for BiometricIcon. The fingerprint icon is shown until a biometric type is
        /// read.
        /// </summary>
        public ImageSource _biometricIcon = ApolloImages.IconFingerprintGreen;

        #endregion

        #region ctor
        public SessionValidationViewModel(
            IConfigurationStore configurationStore,
            INavigationCoordinator navigationCoordinator,
            IBiometricsService biometricsService,
            ILocalPinService localPinService,
            ISessionService sessionService,
            IDataStore dataStore,
            ILandingPageService landingPageService)
            : base(configurationStore, navigationCoordinator)
        {
            _biometricsService = biometricsService;
            _localPinService = localPinService;
            _sessionService = sessionService;
            _dataStore = dataStore;
            _landingPageService = landingPageService;

            Title = "Session Validation";

            //Commands
            ProceedPinLoginCommand = new Command(async () => { await _commandPreventer.GuardAsync(ProceedPinLogin); });
            // Each command body calls GuardAsync on the shared _commandPreventer with its handler.
            ProceedFingerprintLoginCommand = new Command(async () => { await _commandPreventer.GuardAsync(ProceedFingerprintLogin); });
            ChangeSessionCommand = new Command(async () => { await _commandPreventer.GuardAsync(ChangeSession); });
            ForgotPasswordCommand = new Command(async () => { await _commandPreventer.GuardAsync(ForgotPassword); });
        }
        #endregion
        /// <summary>
        /// Asks for the payroll web password in a masked prompt. A server check of that password
        /// must succeed before the session is logged in and the local PIN settings open.
        /// </summary>
        private async Task ForgotPassword()
        {
            await GuardExceptionAsync(async () =>
            {
                var response = await UserDialogs.Instance.PromptAsync(new PromptConfig
                {
                    CancelText = "Cancel",
                    Title = "Forgot Local PIN",
                    Message = "We need to verify your identity before continuing with PIN change." +
                              System.Environment.NewLine +
                              System.Environment.NewLine +
                              "Enter your payroll web password." +
                              System.Environment.NewLine +
                              "(Live connection is required)",
                    OkText = "Confirm",
                    InputType = InputType.Password
                }, CancellationToken.None);

                // Ok is false when the user picks Cancel, and then nothing else happens.
                if (response.Ok)
                {
                    // If this throws, GuardExceptionAsync receives the exception and the login and
                    // navigation below never run.
                    await _sessionService.AuthenticateSession(CancellationToken.None, SessionId, response.Text);

                    //Continue onto Yes route
                    await _landingPageService.LoginSessionAndContinueWithAsync(SessionId,
                                                                               async () => { await (await NavigationCoordinator.SetAsync<PreferenceViewModel>(false)).NavigateToLocalPinSettingAsync(); });
                }
            });
        }

        /// <summary>
        /// Proceeds the pin login.
        /// </summary>
        private async Task ProceedPinLogin()
        {
            // Rules are checked in order: blank first, then length. For example, "12345" fails the
            // length check because it has 5 characters, while "123456" goes on to ValidatePin.
            // Only the length is tested here, not whether the characters are digits.
            await GuardExceptionAsync(async () =>
            {
                if (Pin.IsNullOrWhiteSpace())
                {
                    await NotifyOperationFailed("", "Local PIN can not be blank.");
                    return;
                }
                else if (Pin.Length < 6)
                {
                    await NotifyOperationFailed("", "Local PIN can not be less than 6 digits.");
                    return;
                }

                // No return value is read. The login on the next line is skipped only if this call
                // throws.
                await _localPinService.ValidatePin(SessionId, Pin);

                await _landingPageService.LoginSessionAndNavigateToLandingPageAsync(SessionId);
            });
        }

        /// <summary>
        /// Proceeds the fingerprint login.
        /// </summary>
        private async Task ProceedFingerprintLogin()
        {
            await GuardExceptionAsync(async () =>
            {
                // Without enrollment or available biometrics the method does nothing and shows no
                // message. This matters because SetSessionId calls it automatically each time a
                // session is set.
                if (_localPinService.IsFingerprintEnrolled(SessionId) &&
                    await _biometricsService.IsAvailable())
                {
                    try
                    {
                        // The prompt text is the message chosen for the enabled biometric type.
                        // Exceptions other than the three caught below go on to
                        // GuardExceptionAsync.
                        await _biometricsService.Evaluate(_biometricEvalMsg);
                        await _landingPageService.LoginSessionAndNavigateToLandingPageAsync(SessionId);
                    }
                    catch (BiometricsException bce)
                    {
                        // A cancelled scan shows no alert and leaves the screen open, so the user
                        // can type a PIN instead.
                        if (bce.IsCancelled)
                        {
                            //Do nothing.
                        }

                        else
                        {
                           
                           await UserDialogs.Instance.AlertAsync(bce.Message, "Fail Biometric Authentication");
                        }
                    }
                    catch (BiometricsHardwareException bhe)
                    {
                        // The alert is awaited first, then enrollment is cleared and availability
                        // recomputed so the biometric button reflects the change.
                        await UserDialogs.Instance.AlertAsync(bhe.Message, "Fail Biometric Authentication");
                        _sessionService.SetFingerprintEnrollment(SessionId, false);
                        UpdateIsFingerprintAvailableStatus();
                    }
                    catch (BiometricConfigurationException)
                    {
                        // The message names the biometric kind from _biometricDesc. For example,
                        // with a fingerprint device it reads "One or more of your fingerprint were
                        // deleted or changed." Enrollment is then cleared so the next login needs
                        // the PIN.
                        await UserDialogs.Instance.AlertAsync(
                                        String.Format(
                                        "One or more of your {0} were deleted or changed." +
                                        System.Environment.NewLine +
                                        System.Environment.NewLine +
                                        "To continue, enter your PIN to verify your identity.",
                                         _biometricDesc),
                                        "Fail Biometric Authentication");

                        _sessionService.SetFingerprintEnrollment(SessionId, false);
                        UpdateIsFingerprintAvailableStatus();
                    }
                }
            });
        }

        /// <summary>
        /// Changes the session.
        /// </summary>
        private async Task ChangeSession()
        {
            // Makes SessionViewModel the navigation root, passing false. Unlike the other
            // handlers, this call is not wrapped in GuardExceptionAsync.
            await NavigationCoordinator.SetAsync<SessionViewModel>(false);
        }

        /// <summary>
        /// Updates the fingerprint available status.
        /// </summary>
        private async void UpdateIsFingerprintAvailableStatus()
        {
            // The method is async void, so callers go on without waiting for it. Any exception is
            // swallowed by the empty catch, and the properties keep their earlier values.
            // IsAvailable is queried only when the session is enrolled, because the && operator
            // short-circuits.
            try
            {
               IsFingerprintAvailable = _localPinService.IsFingerprintEnrolled(SessionId) &&
                                        await _biometricsService.IsAvailable();

                // Any other enabled type leaves the description, prompt message and icon
                // unchanged.
                switch (_biometricsService.BiometricEnabledType)
                {
                    case BiometricType.Fingerprint:
                        _biometricDesc = "fingerprint";
                        _biometricEvalMsg = _fingerprintEvalMsg;
                  
                        BiometricIcon = ApolloImages.IconFingerprintGreen;
                        break;
                    case BiometricType.FaceRecognition:
                        _biometricDesc = "face id";
                        _biometricEvalMsg = _faceRecognitionEvalMsg;
           
                        BiometricIcon = ApolloImages.IconFaceIdGreen;
                        break;
                }
            }
            catch
            { 
                
            }
        }

        #region Implemented Interface IViewModel
        public string GetTitle()
        {
            return Title;
        }

        /// <summary>
        /// Left empty, because all per-session setup happens in SetSessionId.
        /// </summary>
        public void Init()
        {
            
        }

        /// <summary>
        /// Throws ArgumentNullException for an empty string as well as for null. Order matters
        /// after that: SessionId must be stored before the availability, photo and greeting lookups
        /// that read it.
        /// </summary>
        public void SetSessionId(string sessionId)
        {
            if (String.IsNullOrEmpty(sessionId))
            { throw new ArgumentNullException("sessionId"); }

            SessionId = sessionId;

            //Refresh fingerprint button visibility
            UpdateIsFingerprintAvailableStatus();

            UpdateEmployeePhoto();

            //Update greetings and employee photo
            var employee = _dataStore.GetEmployeeBasicInfo(SessionId);
            // The name is chosen by a fallback chain: DisplayName, then FirstName + " " + Surname,
            // then the session's user name. For example, an empty DisplayName with FirstName "A"
            // and Surname "B" gives "Hi A B!". If FirstName and Surname are both null, the result
            // is " ", which is not empty, so the session user name is not used.
            string displayName = null;
            if (employee != null)
            {
                displayName = employee.DisplayName;
                if (String.IsNullOrEmpty(displayName))
                {
                    displayName = employee.FirstName + " " + employee.Surname;
                }
            }

            if (String.IsNullOrEmpty(displayName))
            {
                displayName = _sessionService.GetSessionUserName(SessionId);
            }

            Greetings = "Hi " + displayName + "!";

          // The returned task is not awaited and does not go through _commandPreventer.
          // SetSessionId therefore returns while the biometric attempt is still running.
          ProceedFingerprintLogin();
        }

        public void NavigatedTo(object stateObject)
        {
            
        }

        public void NavigatingTo(object stateObject)
        {
        }

        #endregion
        /// <summary>
        /// Builds the photo from the stored bytes. A missing record, null bytes or an empty array
        /// all fall back to the generic people icon. The stream factory makes a new MemoryStream
        /// over the same array each time it is called.
        /// </summary>
        private void UpdateEmployeePhoto()
        {
            var employeePhoto = _dataStore.GetEmployeePhoto(SessionId)?.Image;
            if (employeePhoto != null && employeePhoto.Length != 0)
            {
                EmployeePhoto = ImageSource.FromStream(() => { return new MemoryStream(employeePhoto); });
            }
            else
            {
                EmployeePhoto = ApolloImages.IconPeople;
            }
        }

    }
}
