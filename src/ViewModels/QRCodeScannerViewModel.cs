/*
 * Handles the result of a QR scan for device registration, along with the scanner's cancel and
 * help actions. ScanResult rejects blank text and asks ISessionService to turn the text into
 * registration info. On success it resolves a RegisterDeviceViewModel from the Autofac context,
 * gives it the info, and swaps it in through the navigation coordinator. Cancel pops to the
 * navigation root, and help pushes a help view model that carries this screen's toolbar setting.
 * All three paths go through the same ReentrantPreventer field before GuardExceptionAsync.
 */
namespace MivoTro.ViewModels
{
    using System;
    using System.Threading.Tasks;

    using Autofac;

    using MivoTro.Interfaces;
    using MivoTro.Utility;
    using MivoTro.ViewFactory;

    using Xamarin.Forms;
    using ZXing.Net.Mobile.Forms;

    public class QRCodeScannerViewModel : BaseViewModel, IViewModel
    {
        #region Fields

        private readonly IComponentContext _componentContext;
        private readonly ISessionService _sessionService;
        /// <summary>
        /// Set by SetHideToolbar. It is read both by the HideToolbar override and when passing the
        /// setting on to the help screen.
        /// </summary>
        private bool _hideToolbar;
        #endregion

        #region Properties

        /// <summary>
        /// A get-only override; the value changes only through SetHideToolbar.
        /// </summary>
        public override bool HideToolbar
        {
            get
            {
                return this._hideToolbar; 
            }
        }

        public System.Windows.Input.ICommand CancelCommand
        {
            get;
            private set;
        }

        public System.Windows.Input.ICommand HelpCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// One instance shared by cancel, help and scan handling, so all three pass through the
        /// same guard.
        /// </summary>
        private Core.ReentrantPreventer _reentrantPreventer = new Core.ReentrantPreventer();
        #endregion

        #region Constructor

        public QRCodeScannerViewModel(
            IConfigurationStore configurationStore,
            INavigationCoordinator navigationCoordinator,
            IDataStore dataStore,
            IComponentContext componentContext,
            ISessionService sessionService)
            : base(configurationStore, navigationCoordinator)
        {
            this._componentContext = componentContext;
            this._sessionService = sessionService;
            this.Title = "Register Device";

            this.CancelCommand = new Command(async () => await this._reentrantPreventer.GuardAsync(this.CancelScanning));
            this.HelpCommand = new Command(async () => await this._reentrantPreventer.GuardAsync(this.Help));
        }
        #endregion

        #region Commands

        private async Task Help()
        {
            await this.GuardExceptionAsync(
                async () =>
                    {
                        // Resolved from the container on each tap, so whether the instance is new
                        // or shared follows its Autofac registration.
                        var helpIntroViewModel = this._componentContext.Resolve<HelpIntroViewModel>();
                        helpIntroViewModel.SetHideToolbar(this._hideToolbar);
                        helpIntroViewModel.SetSkipBack(true);

                        await this.NavigationCoordinator.PushAsync(helpIntroViewModel);
                    });
        }

        private async Task CancelScanning()
        {
            await this.GuardExceptionAsync(
                async () =>
                    {
                        // Cancelling goes back to the root page, not just one page back.
                        await this.NavigationCoordinator.PopToRootAsync();
                    });
        }

        public void ScanResult(string scannedText)
        {
            this._reentrantPreventer.GuardAsync(
                async () =>
                    {
                        // The checks run in order: blank text, then the parse result, then the
                        // resolve. The first two failures show a message and stop; the last stops
                        // silently.
                        await this.GuardExceptionAsync(
                            async () =>
                                {
                                    // Whitespace-only text counts as empty, e.g. "  " gets the
                                    // empty-information message.
                                    if (string.IsNullOrWhiteSpace(scannedText))
                                    {
                                        await this.NotifyOperationFailed(null, "QR Code has empty information.");
                                        return;
                                    }

                                    // A null result from the session service is reported as an
                                    // invalid code.
                                    var registrationInfo = this._sessionService.RetrieveRegistrationInfo(scannedText);
                                    if (registrationInfo == null)
                                    {
                                        await this.NotifyOperationFailed(null, "Invalid QR Code.");
                                        return;
                                    }

                                    var registerDeviceViewModel = this._componentContext.Resolve<RegisterDeviceViewModel>();
                                    if (registerDeviceViewModel == null) return;

                                    // The registration info is set before the swap, so the new
                                    // page already has it when it appears.
                                    registerDeviceViewModel.SetRegistrationInfo(registrationInfo);

                                    await this.NavigationCoordinator.SwapAsync(registerDeviceViewModel, true);
                                });
                    });
        }

        /// <summary>
        /// Call this before the page is shown so HideToolbar and the help screen see the intended
        /// value.
        /// </summary>
        public void SetHideToolbar(bool isHidden)
        {
            this._hideToolbar = isHidden;
        }
        #endregion

        #region Interface implementations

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
