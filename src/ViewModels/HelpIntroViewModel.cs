/*
 * Runs a three-page introduction carousel and its skip action. Init fills IntroData with fixed
 * pages, and the view tracks the current page through Position. Skip goes ahead only once camera
 * permission is granted, asking through the permission helper if needed. It then either pops back
 * or swaps to a QR scanner view model resolved from the container, which carries this screen's
 * toolbar flag. SetHideToolbar and SetSkipBack must be called before Skip runs for their values to
 * count.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;
using Autofac;
using MivoTro.ViewFactory;
using Xamarin.Forms;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using MivoTro.Controls.ApolloStyle;
using MivoTro.Interfaces;

namespace MivoTro.ViewModels
{
    public class HelpIntroViewModel : BaseViewModel, IViewModel
    {
        public HelpIntroViewModel(IConfigurationStore configurationStore, INavigationCoordinator navigationCoordinator, IComponentContext componentContext)
            : base (configurationStore, navigationCoordinator)
        {
            _componentContext = componentContext;
            Title = "Intro Help";
            SkipCommand = new Command(Skip);
        }

        /// <summary>
        /// Reads the flag set by SetHideToolbar, which is false until that method is called.
        /// </summary>
        public override bool HideToolbar => _hideToolbar;

        public bool IsSkipBack => _isSkipBack;

        public ObservableCollection<AppIntroData> IntroData
        {
            get { return _introData; }
            set { SetProperty(ref _introData, value, "IntroData"); }
        }

        public int Position
        {
            get { return _position; }
            set { SetProperty(ref _position, value, "Position"); }
        }

        public ICommand SkipCommand { get; protected set; }

        /// <summary>
        /// This is async void because it is a command target; the work runs inside the base class's
        /// GuardExceptionAsync wrapper.
        /// </summary>
        private async void Skip()
        {
            await GuardExceptionAsync(async () =>
            {
                var result = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Camera);
                // The helper is asked only when the first check is not Granted. If it still is not
                // Granted, Skip does nothing and the intro stays on screen.
                if (result == PermissionStatus.Granted || await Utility.Permission.Checker(Permission.Camera) == PermissionStatus.Granted)
                {
                    if (IsSkipBack)
                    {
                        await NavigationCoordinator.PopAsync();
                    }
                    else
                    {
                        var nextScreen = _componentContext.Resolve<QRCodeScannerViewModel>();
                        // The scanner inherits this screen's toolbar setting before it is shown.
                        nextScreen.SetHideToolbar(_hideToolbar);

                        await NavigationCoordinator.SwapAsync<QRCodeScannerViewModel>(nextScreen, true);
                    }
                }
            });
        }

        public string GetTitle()
        {
            return Title;
        }

        public void Init()
        {
            // Init replaces the collection rather than adding to it, so repeated calls do not
            // duplicate the pages.
            IntroData = new ObservableCollection<AppIntroData>(GetIntroData());
        }

        public void NavigatedTo(object stateObject)
        {
        }

        public void NavigatingTo(object stateObject)
        {
        }

        public void SetHideToolbar(bool isHidden)
        {
            _hideToolbar = isHidden;
        }

        public void SetSkipBack(bool isSkipBack)
        {
            _isSkipBack = isSkipBack;
        }

        private IEnumerable<AppIntroData> GetIntroData()
        {
            // List order is page order, and the doubled Environment.NewLine leaves a blank line
            // between the two paragraphs of each message.
            return new List<AppIntroData>
            {
                new AppIntroData("Pre-requisite","This app works together with \"Sage 300 People-Self Service\" online portal. " + Environment.NewLine + Environment.NewLine + "To utilize this app, you must have a registered account with your company's online portal.", ApolloImages.AppIntro1),
                new AppIntroData("Scan QR Code","Login to \"Sage 300 People Self Service\" online portal and navigate to \"Setup Mobile\" page. " + Environment.NewLine + Environment.NewLine + "Use your app to scan the provided QR code.", ApolloImages.AppIntro2),
                new AppIntroData("Register Device","Agree with our T&C's and privacy policy. " + Environment.NewLine + Environment.NewLine + "Tap \"Accept and Continue\" to register your device.", ApolloImages.AppIntro3)
            };
        }

        /// <summary>
        /// Position starts at 0, the first page.
        /// </summary>
        private int _position;
        private bool _hideToolbar;
        private readonly IComponentContext _componentContext;
        private bool _isSkipBack;
        private ObservableCollection<AppIntroData> _introData = new ObservableCollection<AppIntroData>();
    }

    /// <summary>
    /// One carousel page; its values are set once by the constructor and are read-only outside it.
    /// </summary>
    public class AppIntroData
    {
        public string Title { get; private set; }

        public string Message { get; private set; }

        public ImageSource ImageSource { get; private set; }

        public AppIntroData(string title, string message, ImageSource imageSource)
        {
            Title = title;
            Message = message;
            ImageSource = imageSource;
        }
    }
}
