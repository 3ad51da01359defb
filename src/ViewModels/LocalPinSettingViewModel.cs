/*
 * Drives a settings page that sets, changes or removes the local PIN of the active session and
 * turns biometric sign-in (fingerprint or face) on or off. The constructor routes all three
 * commands through one shared ReentrantPreventer and subscribes to the PIN service's change
 * events, so IsPinEnabled and IsFingerprintEnrolled follow the service; a real change to
 * enrollment also refreshes the caption and icon. Init must be called after construction to
 * compute IsFingerprintSupported and set the caption. ResetPassword checks the PIN and stores it,
 * and when no PIN existed before it offers biometric enrollment in a retry loop before leaving the
 * page.
 */
using MivoTro.Enums;
using MivoTro.Exceptions;
using MivoTro.ExtensionMethods;
using MivoTro.Core;
using MivoTro.Interfaces;
using MivoTro.ViewFactory;
using System;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using MivoTro.Controls.ApolloStyle;

namespace MivoTro.ViewModels
{
    public class LocalPinSettingViewModel : BaseViewModel, IViewModel
    {
        private readonly IBiometricsService _biometricsService;
        private readonly ILocalPinService _localPinService;
        private readonly IAnalyticEvents _analytic;

        private bool _isPinEnabled;
        private bool _isFingerprintSupported;
        private bool _isFingerprintEnrolled;
        /// <summary>
        /// The fingerprint and face strings form pairs; every message below takes the fingerprint
        /// text when BiometricEnabledType is Fingerprint and the face text for any other type.
        /// </summary>
        private string _fingerprintEnabledMsg = "Fingerprint authentication enabled";
        private string _fingerprintDisabledMsg = "Fingerprint authentication disabled";
        private string _fingerprintEvalMsg = "Please touch fingerprint sensor to confirm enrollment.";
        private string _fingerprintEnabledCaption = "Your fingerprint authentication is enabled.";
        private string _fingerprintRequestCaption = "Enable biometric authentication.";
		// face recognition
		private string _faceRecognitionEnabledMsg = "Face authentication enabled";
		private string _faceRecognitionDisabledMsg = "Face authentication disabled";
		private string _faceRecognitionEvalMsg = "Please perform face id recognition to confirm enrollment.";
		private string _faceRecognitionCaption = "Your face id authentication is enabled.";
		private string _faceRecognitionRequestCaption = "Enable face id authentication.";
        private string _pin = string.Empty;

        public string Pin
        {
            get { return _pin; }
            set
            {
                SetProperty(ref _pin, value);
            }
        }

        public bool IsPinEnabled
        {
            get { return _isPinEnabled; }
            set
            {
                SetProperty(ref _isPinEnabled, value);
            }
        }

        public bool IsFingerprintSupported
        {
            get { return _isFingerprintSupported; }
            set
            {
                SetProperty(ref _isFingerprintSupported, value);
            }
        }

        /// <summary>
        /// Despite its name, this holds enrollment for whichever biometric type the device reports;
        /// the caption is refreshed only when SetProperty reports that the value changed.
        /// </summary>
        public bool IsFingerprintEnrolled
        {
            get { return _isFingerprintEnrolled; }
            set
            {
                if (SetProperty(ref _isFingerprintEnrolled, value))
                {
                    TogglingBiometricCaption();
                }
            }
        }

        private string _biometricCaption = string.Empty;
        public string BiometricCaption
        {
            get { return _biometricCaption; }
            set
            {
                SetProperty(ref _biometricCaption, value);
            }
        }

        /// <summary>
        /// The fingerprint icon is the default until TogglingBiometricCaption picks another.
        /// </summary>
        public ImageSource _biometricIcon = ApolloImages.IconFingerprint;
        public ImageSource BiometricIcon
        {
            get { return _biometricIcon; }
            set
            {
                SetProperty(ref _biometricIcon, value);
            }
        }

        public ICommand ResetPasswordCommand { get; private set; }

        public ICommand RemovePasswordCommand { get; private set; }

        public ICommand ToggleFingerprintEnrollmentCommand { get; private set; }

        public LocalPinSettingViewModel(IConfigurationStore configurationStore, INavigationCoordinator navigationCoordinator, IBiometricsService biometricsService, ILocalPinService localPinService, IAnalyticEvents analytic)
            : base(configurationStore, navigationCoordinator)
        {
            _biometricsService = biometricsService;
            _localPinService = localPinService;
            _analytic = analytic;
            this.Title = "Local PIN";
            // A single preventer instance is shared by the three commands, so whatever guarding it
            // does applies to them together, not to each command separately.
            var commandPreventer = new ReentrantPreventer();
            this.ResetPasswordCommand = new Command(async () => await commandPreventer.GuardAsync(ResetPassword));
            this.RemovePasswordCommand = new Command(async () => await commandPreventer.GuardAsync(RemovePassword));
            this.ToggleFingerprintEnrollmentCommand = new Command(async () => await commandPreventer.GuardAsync(ToggleFingerprintEnrollment));
            // Each handler reads the service's current value rather than the event arguments; the
            // direct read on the next line sets the starting value without waiting for an event.
            _localPinService.ActiveSessionPinEnableChanged += (s, e) => IsPinEnabled = _localPinService.IsActiveSessionPinEnabled;
            IsPinEnabled = _localPinService.IsActiveSessionPinEnabled;
            _localPinService.ActiveSessionFingerprintEnrollmentChanged += (s, e) => IsFingerprintEnrolled = _localPinService.IsActiveSessionFingerprintEnrolled;
            // The caption is refreshed here only if the service value differs from the initial
            // false; Init calls TogglingBiometricCaption again, so the caption is set in either
            // case.
            IsFingerprintEnrolled = _localPinService.IsActiveSessionFingerprintEnrolled;
        }

        /// <summary>
        /// The success notice is awaited before the page is popped, so it appears over this page;
        /// any exception is passed to GuardExceptionAsync and the page then stays open.
        /// </summary>
        private async Task RemovePassword()
        {
            await GuardExceptionAsync(async () =>
                {
                    _analytic.LocalPinRemove();
                    _localPinService.RemoveActiveSessionLocalPin();
                    await NotifyOperationSucceeded(string.Empty, "Local PIN successfully removed.");
                    await NavigationCoordinator.PopAsync();
                }
            );
        }

        private async Task ResetPassword()
        {
            await GuardExceptionAsync(async () =>
                {
                    // Null, empty or fewer than six characters fails here, and the loop below then
                    // requires every character to be a digit: "123456" passes, "12345" fails here,
                    // and "12a456" fails in the loop.
                    if (Pin.IsNullOrEmpty() || Pin.Length < 6)
                    {
                        await NotifyOperationFailed(string.Empty, "Local PIN must be 6 digits.");
                        return;
                    }
                    foreach (var c in Pin)
                    {
                        if (!char.IsDigit(c))
                        {
							await NotifyOperationFailed(string.Empty, "Local PIN must be 6 digits.");
                            return;
                        }
                    }
                    // Read before SetActiveSessionLocalPin because that call can turn the flag on;
                    // true means an existing PIN is being changed, so enrollment is offered only
                    // when a PIN is first set.
                    var isChangingPin = _localPinService.IsActiveSessionPinEnabled;
                    _analytic.LocalPinSet();
                    await _localPinService.SetActiveSessionLocalPin(Pin);
                    await NotifyOperationSucceeded(string.Empty, "Local PIN successfully changed.");
                    if (!isChangingPin && await _biometricsService.IsAvailable())
                    {
                        // The prompt repeats while the user answers Yes. Success, a cancelled
                        // scan, a hardware error or a configuration error leaves the loop, and any
                        // other BiometricsException shows its message and asks again.
                        while (await PromptAlert("Biometric Authentication", BiometricEnrollmentMessage(), "Yes", "No"))
                        {
							string msg = _biometricsService.BiometricEnabledType == BiometricType.Fingerprint ? _fingerprintEvalMsg : _faceRecognitionEvalMsg;
                            try
                            {
								await _biometricsService.Evaluate(msg);
                                await _localPinService.SetActiveSessionFingerprintEnrollment(true);
                                break;
                            }
                            catch (BiometricsException ex)
                            {
								await NotifyOperationFailed("Biometric Authentication", ex.Message);
                                // A cancelled scan ends the offer at once instead of asking again.
                                if (ex.IsCancelled) break;
                            }
                            catch (BiometricsHardwareException hwEx)
                            {
								await NotifyOperationFailed("Biometric Hardware", hwEx.Message);
                                break;
                            }
                            catch (BiometricConfigurationException configs)
                            {
                                await NotifyOperationFailed("Biometric Configuration", configs.Message);
                                break;
                            }
                        }
                    }
                    // The page is popped whether or not enrollment happened, but not when PIN
                    // validation returned early.
                    await NavigationCoordinator.PopAsync();
                }
            );
        }

        /// <summary>
        /// When the session is enrolled, this turns biometrics off without a scan. Otherwise it
        /// turns them on only if a PIN exists and the scan succeeds, and with neither enrolled nor
        /// PIN set it does nothing.
        /// </summary>
        private async Task ToggleFingerprintEnrollment()
        {
            await GuardExceptionAsync(async () =>
                {
                    if (_localPinService.IsActiveSessionFingerprintEnrolled)
                    {
                        await _localPinService.SetActiveSessionFingerprintEnrollment(false);
                        await NotifyOperationSucceeded("Biometric Authentication", _biometricsService.BiometricEnabledType == BiometricType.Fingerprint ? _fingerprintDisabledMsg : _faceRecognitionDisabledMsg);
                    }
                    else if (_localPinService.IsActiveSessionPinEnabled)
                    {
						string msg = _biometricsService.BiometricEnabledType == BiometricType.Fingerprint ? _fingerprintEvalMsg : _faceRecognitionEvalMsg;
                        try
                        {
							await _biometricsService.Evaluate(msg);
                            await _localPinService.SetActiveSessionFingerprintEnrollment(true);
                            await NotifyOperationSucceeded("Biometric Authentication", _biometricsService.BiometricEnabledType == BiometricType.Fingerprint ? _fingerprintEnabledMsg : _faceRecognitionEnabledMsg);
                        }
                        catch (BiometricsException ex)
                        {
                            // A scan the user cancelled is silent; every other biometric error is
                            // shown.
                            if (!ex.IsCancelled)
                                await NotifyOperationFailed("Biometric Authentication", ex.Message);
                        }
                        catch (BiometricsHardwareException hwEx)
                        {
                            await NotifyOperationFailed("Biometric Hardware", hwEx.Message);
                        }
                        catch (BiometricConfigurationException configs)
                        {
                            await NotifyOperationFailed("Biometric Configuration", configs.Message);
                        }
                    }
                }
            );
        }

        /// <summary>
        /// Reads the backing field, which the IsFingerprintEnrolled setter has already updated. For
        /// types other than Fingerprint and FaceRecognition the caption is cleared and the icon
        /// keeps its last value.
        /// </summary>
        private void TogglingBiometricCaption()
        {
            switch (_biometricsService.BiometricEnabledType)
            {
                case BiometricType.Fingerprint:
                    BiometricCaption = _isFingerprintEnrolled ? _fingerprintEnabledCaption : _fingerprintRequestCaption;
                    BiometricIcon = ApolloImages.IconFingerprint;
                    break;
				case BiometricType.FaceRecognition:
					BiometricCaption = _isFingerprintEnrolled ? _faceRecognitionCaption : _faceRecognitionRequestCaption;
					BiometricIcon = ApolloImages.IconFaceId;
					break;
			
                default:
                    BiometricCaption = string.Empty;
                    break;
            }
        }

		/// <summary>
		/// For Fingerprint this builds: "Your device support fingerprint authentication.", a
		/// newline, the question, a blank line, then the note about this page. Any other type
		/// leaves authType empty in every sentence.
		/// </summary>
		private string BiometricEnrollmentMessage()
		{
			string authType = string.Empty;
        
			if (_biometricsService.BiometricEnabledType == BiometricType.Fingerprint)
			{
				authType = "fingerprint";
			}
			if (_biometricsService.BiometricEnabledType == BiometricType.FaceRecognition)
			{
				authType = "face id";
			}

			var msg = new StringBuilder();

			msg.Append(string.Format("Your device support {0} authentication.", authType));
			msg.AppendLine();
			msg.Append(string.Format("Do you want to enable {0} authentication when accessing current session?", authType));
			msg.AppendLine();
			// Two AppendLine calls end the question line and then add one blank line before the
			// last sentence.
			msg.AppendLine();
			msg.Append(string.Format("You can enable/disable {0} authentication anytime in this page.", authType));

			return msg.ToString();
		}

		public string GetTitle()
        {
            return Title;
        }

        /// <summary>
        /// IsFingerprintSupported is true only when the device reports biometrics and a PIN is
        /// already set; it is assigned only here, so a later change to IsPinEnabled does not
        /// recompute it.
        /// </summary>
        public async void Init()
        {
            IsFingerprintSupported = await _biometricsService.IsAvailable() && IsPinEnabled;
            TogglingBiometricCaption();
        }

        public void NavigatedTo(object stateObject)
        {
        }

        public void NavigatingTo(object stateObject)
        {
        }
    }
}
