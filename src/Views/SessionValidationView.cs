/*
 * Builds in code the lock screen shown when a local PIN is enabled: a greeting and photo, a
 * six-digit PIN field with a confirm button, a fingerprint icon that can be hidden, and buttons
 * for a forgotten PIN or switching the user session. Every changing value and every action is
 * bound by name to SessionValidationViewModel members, so the view keeps no state of its own. A
 * successful view model operation comes back through IViewModelOperationSucceededListener and is
 * shown as an alert.
 */
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using MivoTro.Controls;
using MivoTro.Controls.ApolloStyle;
using MivoTro.ExtensionMethods;
using MivoTro.Interfaces;
using MivoTro.ViewModels;
using Xamarin.Forms;

namespace MivoTro.Views
{
    public class SessionValidationView
        : BasePage, IViewModelOperationSucceededListener
    {
        public SessionValidationView()
        {
            // Rows 0 and 6 are star-sized and split the leftover height equally, while rows 1 to 5
            // size to their content. The greeting sits at the bottom of row 0 and the switch-user
            // button at the bottom of row 6, so the middle block sits roughly centred and the
            // switch button rests at the foot.
            var contentLayout = new Grid
            {
                VerticalOptions = LayoutOptions.FillAndExpand,

                RowDefinitions = new RowDefinitionCollection
                {
                    new RowDefinition { Height = GridLength.Star },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Star) }
                },

                ColumnDefinitions = new ColumnDefinitionCollection
                {
                    new ColumnDefinition { Width = GridLength.Star },
                }
            };

            var greetingsLabel = new Label { Style = Sage.ContentHeadingLabelStyle, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.End, VerticalTextAlignment = TextAlignment.Center, Margin = 10 };
            // The arguments 0, 1, 0, 1 mean column 0, row 0, because the right and bottom indices
            // passed to Grid.Children.Add are exclusive.
            contentLayout.Children.Add(greetingsLabel, 0, 1, 0, 1);

            var employeePhoto = new ImageCircle { HeightRequest = 90, WidthRequest = 90, Aspect = Aspect.AspectFill, Source = ApolloImages.IconPeople, HorizontalOptions = LayoutOptions.Center, BorderWidth = 5 };
            contentLayout.Children.Add(employeePhoto, 0, 1, 1, 2);

            // MaxLength 6 and the numeric keyboard match the six-digit PIN that the prompt asks
            // for.
            var pinEntry = new ExtendedEntry
            {
                TextColor = ApolloColors.PrimaryBrightGreen,
                WidthRequest = 150,
                Keyboard = Keyboard.Numeric,
                IsPassword = true,
                IsDigitInput = true,
                MaxLength = 6,
                HorizontalOptions = LayoutOptions.Center,
                AutomationId = "uxLocalPin"
            };

            // The prompt and the entry share row 2 in one stack, with 15 units of top padding
            // above it and 25 units between them.
            contentLayout.Children.Add(new StackLayout
            {
                Padding = new Thickness(0, 15, 0, 0),
                Spacing = 25,

                Children =
                {
                    new Label{Text = $"Local PIN is enabled.{System.Environment.NewLine}Enter your 6 digits PIN to continue.", 
                        Style= Sage.TextStyle, HorizontalOptions = LayoutOptions.Center, HorizontalTextAlignment = TextAlignment.Center,
                        LineBreakMode= LineBreakMode.WordWrap},
                        pinEntry
                }
            }, 0, 1, 2, 3);

            var confirmButton = new ExtendedButton { Text = "Confirm", Style = Sage.ButtonStyle , WidthRequest = 150, HorizontalOptions = LayoutOptions.Center, AutomationId = "uxConfirmLogin" };
            contentLayout.Children.Add(confirmButton, 0, 1, 3, 4);

            // The image has no fixed source. Both its icon and its visibility come from the view
            // model, so it disappears when IsFingerprintAvailable is false.
            var fingerprintImage = new Image { HeightRequest = 50, WidthRequest = 50, AutomationId = "uxFingerprint" };
            contentLayout.Children.Add(fingerprintImage, 0, 1, 4, 5);

            var forgotPasswordButton = new ExtendedButton { Text = "Forgot Local PIN?", TextColor = ApolloColors.PrimaryBrightGreen, BackgroundColor = Color.Transparent, HorizontalOptions = LayoutOptions.Center ,AutomationId= "uxForgotPassword" };
            contentLayout.Children.Add(forgotPasswordButton, 0, 1, 5, 6);

            var switchUserButton = new ExtendedButton { Text = "Switch User Session", TextColor = ApolloColors.PrimaryBrightGreen, BackgroundColor = Color.Transparent, HorizontalOptions = LayoutOptions.Center, VerticalOptions= LayoutOptions.End ,AutomationId= "uxSwitchUser" };
            contentLayout.Children.Add(switchUserButton, 0, 1, 6, 7);

            var scrollView = new ScrollView
            {
                AutomationId = "uxScrollView",
                Padding = new Thickness(5, 5, 5, 5),
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Content = contentLayout
            };


            Content = scrollView;

            greetingsLabel.SetBinding(Label.TextProperty, nameof(SessionValidationViewModel.Greetings));
            employeePhoto.SetBinding(Image.SourceProperty, nameof(SessionValidationViewModel.EmployeePhoto));
            // TwoWay keeps the view model's Pin equal to the digits typed here, so it holds the
            // current input when the confirm command runs.
            pinEntry.SetBinding(Entry.TextProperty, nameof(SessionValidationViewModel.Pin), BindingMode.TwoWay);
            confirmButton.SetBinding(Button.CommandProperty, nameof(SessionValidationViewModel.ProceedPinLoginCommand));
            switchUserButton.SetBinding(Button.CommandProperty, nameof(SessionValidationViewModel.ChangeSessionCommand));
            forgotPasswordButton.SetBinding(Button.CommandProperty, nameof(SessionValidationViewModel.ForgotPasswordCommand));
            fingerprintImage.SetBinding(Image.SourceProperty, nameof(SessionValidationViewModel.BiometricIcon));
            fingerprintImage.SetBinding(IsVisibleProperty, nameof(SessionValidationViewModel.IsFingerprintAvailable));
            // The image is not a button, so the fingerprint command is attached through the
            // BouncyTapped extension, which is given the command's property name rather than a
            // binding.
            fingerprintImage.BouncyTapped(nameof(SessionValidationViewModel.ProceedFingerprintLoginCommand));
        }

        /// <summary>
        /// Ignores operationName and operationArguments and shows only the message in a Success
        /// alert.
        /// </summary>
        public async System.Threading.Tasks.Task OnViewModelOperationSucceeded(string operationName,
            string operationMessage, params object[] operationArguments)
        {
            await DisplayAlert("Success", operationMessage, "OK");
        }
    }
}
