/*
 * Builds, in code, a settings page where the user sets, changes or removes a local PIN and toggles
 * biometric enrollment. Two white grid cards sit in a scroll view, and every value and action is
 * bound by path to the page's BindingContext (Pin, IsPinEnabled, IsFingerprintSupported, the PIN
 * commands and others). The nested FingerprintOption layout places a caption, an On/Off status and
 * an arrow icon in one row. When a view-model operation succeeds, the page shows an alert through
 * OnViewModelOperationSucceeded.
 */
using MivoTro.Converters;
using MivoTro.Controls;
using MivoTro.Controls.ApolloStyle;
using MivoTro.ExtensionMethods;
using MivoTro.ViewModels;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using static MivoTro.Sage;

namespace MivoTro.Views
{
    public class LocalPinSettingView : BasePage, IViewModelOperationSucceededListener 
    {
        public LocalPinSettingView()
        {
            // These locals are assigned inside the object initializers below by assignment
            // expressions, so the bindings at the end of the constructor can reach the controls
            // after the whole tree is built.
            ExtendedEntry uxLocalPin;
            ExtendedButton uxResetLocalPinButton;
            ExtendedButton uxRemoveLocalPinButton;
            Image uxFingerprintIcon;
            FingerprintOption uxFingerprint;

            // Both columns use star sizing, so the width left after padding and ColumnSpacing is
            // split 0.1 to 0.9, that is 1:9: the icon column gets one tenth and the content column
            // nine tenths.
            var uxSetOrChangeLayout = new Grid
            {
                Padding = new Thickness(15, 15, 15, 15),
                ColumnSpacing = 15,
                RowSpacing = 15,
                BackgroundColor = Color.White,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                RowDefinitions = new RowDefinitionCollection
                {
                    new RowDefinition {Height = GridLength.Auto},
                    new RowDefinition {Height = GridLength.Auto},
                    new RowDefinition {Height = GridLength.Auto},
                    new RowDefinition {Height = GridLength.Auto},
                    new RowDefinition {Height = GridLength.Auto},
                },
                ColumnDefinitions = new ColumnDefinitionCollection
                {
                    new ColumnDefinition { Width = new GridLength(0.1, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(0.9, GridUnitType.Star) },
                },
            };
            // Grid placement arguments are left, right, top and bottom, with right and bottom
            // exclusive, so 0, 2, 0, 1 spans both columns in row 0.
            uxSetOrChangeLayout.Children.Add(new Label {Text = "Set or Change", Style = TitleTextStyle}, 0, 2, 0, 1);
            uxSetOrChangeLayout.Children.Add(new Label {Text = "Changes in local PIN will affect the current session in this device only.", Style = FloatingTextStyle}, 0, 2, 1, 2);
            uxSetOrChangeLayout.Children.Add(new Image {Source = ApolloImages.IconLock, WidthRequest = ApolloImageSizes.StandardIcon, HeightRequest = ApolloImageSizes.StandardIcon, Aspect = Aspect.AspectFit, VerticalOptions = LayoutOptions.Center}, 0, 1, 2, 3);
            // The 6-digit limit shown in the label is enforced by MaxLength 6 on the entry below,
            // with numeric keyboard and digit-only input; IsPassword masks what is typed.
            uxSetOrChangeLayout.Children.Add(new StackLayout
            {
                Spacing = 0,
                Padding = 0,
                Children =
                {
                    new Label {Text = "New Local PIN (6 digits)", Style = FloatingTextStyle},
                    (uxLocalPin = new ExtendedEntry
                    {
                        TextColor = ApolloColors.PrimaryBrightGreen,
                        IsPassword = true,
                        Keyboard = Keyboard.Numeric,
                        IsDigitInput = true,
                        MaxLength = 6,
                        AutomationId = "uxLocalPin"
                    }),
                }
            }, 1, 2, 2, 3);
            // The button sits only in the content column of row 3, so it lines up under the PIN
            // entry rather than under the lock icon.
            uxSetOrChangeLayout.Children.Add(uxResetLocalPinButton = new ExtendedButton { Text = "Change Local PIN", Style = ButtonStyle, VerticalOptions = LayoutOptions.Center, AutomationId = "uxResetLocalPinButton"}, 1, 2, 3, 4);
            // This image has no Source here; its picture comes from the BiometricIcon binding set
            // below.
            uxSetOrChangeLayout.Children.Add(uxFingerprintIcon = new Image
            {
                WidthRequest = ApolloImageSizes.StandardIcon,
                HeightRequest = ApolloImageSizes.StandardIcon,
                Aspect = Aspect.AspectFit,
                VerticalOptions = LayoutOptions.Center,
                AutomationId = "uxFingerprintIcon"
            }, 0, 1, 4, 5);
            
            uxSetOrChangeLayout.Children.Add(uxFingerprint = new FingerprintOption
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill,
                AutomationId = "uxFingerprint"
            },
            1, 2, 4, 5);

            var uxRemoveLayout = new Grid
            {
                Padding = new Thickness(15, 15, 15, 15),
                ColumnSpacing = 15,
                RowSpacing = 15,
                BackgroundColor = Color.White,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                RowDefinitions = new RowDefinitionCollection
                {
                    new RowDefinition {Height = GridLength.Auto},
                    new RowDefinition {Height = GridLength.Auto},
                    new RowDefinition {Height = GridLength.Auto},
                    new RowDefinition {Height = GridLength.Auto},
                },
                ColumnDefinitions = new ColumnDefinitionCollection
                {
                    new ColumnDefinition { Width = new GridLength(0.1, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(0.9, GridUnitType.Star) },
                },
            };

            // The card uses the same two-column split as the set-or-change card, so the icons and
            // buttons of both cards align.
            uxRemoveLayout.Children.Add(new Label {Text = "Remove", Style = TitleTextStyle}, 0, 2, 0, 1);
            uxRemoveLayout.Children.Add(new Label {Text = "This action will remove the local PIN for the current session in this device only.", Style = FloatingTextStyle}, 0, 2, 1, 2);
            uxRemoveLayout.Children.Add(new Image {Source = ApolloImages.IconPermenantDelete, WidthRequest = ApolloImageSizes.StandardIcon, HeightRequest = ApolloImageSizes.StandardIcon, Aspect = Aspect.AspectFit, VerticalOptions = LayoutOptions.Center }, 0, 1, 3, 4);
            uxRemoveLayout.Children.Add(uxRemoveLocalPinButton = new ExtendedButton { Text = "Remove Local PIN", Style = ButtonStyle, AutomationId = "uxRemoveLocalPinButton" }, 1, 2, 3, 4);

            // The StackLayout's Spacing of 15 separates the two cards, and the ScrollView lets the
            // page scroll when both cards are taller than the screen.
            var uxScrollView = new ScrollView {AutomationId = "uxScrollView", Padding = new Thickness(5, 5, 5, 5), VerticalOptions = LayoutOptions.FillAndExpand, HorizontalOptions = LayoutOptions.FillAndExpand, Content = new StackLayout { Padding = 0, Spacing = 15, Children = {uxSetOrChangeLayout, uxRemoveLayout } } };
            Content = uxScrollView;

            // TwoWay mode sends typed digits into Pin and also pushes any Pin change from the view
            // model back into the field, for example clearing it.
            uxLocalPin.SetBinding(Entry.TextProperty, "Pin", BindingMode.TwoWay);
            uxResetLocalPinButton.SetBinding(Button.CommandProperty, "ResetPasswordCommand");
            uxRemoveLocalPinButton.SetBinding(Button.CommandProperty, "RemovePasswordCommand");
            // The whole remove card is hidden while IsPinEnabled is false.
            uxRemoveLayout.SetBinding(IsVisibleProperty, "IsPinEnabled");
            // The icon and the FingerprintOption row both bind IsVisible to
            // IsFingerprintSupported, so they appear and disappear together.
            uxFingerprintIcon.SetBinding(IsVisibleProperty, "IsFingerprintSupported");
            uxFingerprintIcon.SetBinding(Image.SourceProperty, "BiometricIcon");
            uxFingerprint.SetBinding(IsVisibleProperty, "IsFingerprintSupported");
            uxFingerprint.BouncyTapped("ToggleFingerprintEnrollmentCommand");
            // The converter maps true to "On" and false to "Off" for the status text.
            uxFingerprint.Status.SetBinding(Label.TextProperty, "IsFingerprintEnrolled", converter: BooleanConverter.ToObject<string>("On", "Off"));
            // Caption and Status expose the inner controls, so the page binds them directly
            // instead of going through FingerprintOption.
            uxFingerprint.Caption.SetBinding(CaptionText.TextProperty, "BiometricCaption");
        }

        /// <summary>
        /// Only operationMessage is used. operationName and operationArguments are ignored, so
        /// every successful operation shows the same "Success" alert.
        /// </summary>
        public async Task OnViewModelOperationSucceeded(string operationName, string operationMessage, params object[] operationArguments)
        {
            await DisplayAlert("Success", operationMessage, "OK");
        }

        /// <summary>
        /// A custom single-row layout that places its children from right to left: the arrow icon
        /// at the right edge, then the status label, then the caption, which takes whatever width
        /// remains on the left.
        /// </summary>
        class FingerprintOption : Layout<View>
        {
            /// <summary>
            /// Spacing is the gap between neighbouring children. StatusAllowance is extra width
            /// added to the status label's measured width.
            /// </summary>
            const double Spacing = 6;
            const double StatusAllowance = 3;

            Image uxActionNextIcon;
            CaptionText uxFingerprintText;
            Label uxFingerprintStatus;

            public CaptionText Caption => uxFingerprintText;
            public Label Status => uxFingerprintStatus;

            public FingerprintOption()
            {
                Children.Add(uxFingerprintText = new CaptionText
                {
                    Caption = "Biometric Authentication",
                    HorizontalOptions = LayoutOptions.StartAndExpand
                });

                Children.Add(uxFingerprintStatus = new Label
                    {
                        Style = FloatingTextStyle,
                        TextColor = ApolloColors.PrimaryBrightGreen,
                        VerticalTextAlignment = TextAlignment.Center,
                        HorizontalTextAlignment = TextAlignment.End
                    });
                Children.Add(uxActionNextIcon = new Image
                {
                    Source = ApolloImages.IconActionNext,
                    WidthRequest = ApolloImageSizes.StandardIcon,
                    HeightRequest = ApolloImageSizes.StandardIcon,
                    Aspect = Aspect.AspectFit,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.End
                });
            }

            /// <summary>
            /// Children are measured in priority order. The icon gets the full constraint, the
            /// status gets what is left after the icon and one gap, and the caption gets the rest
            /// after both gaps, the status and the allowance. For example, with width 300, icon 24
            /// and status 20, the status is offered 270 and the caption 300-6-24-6-20-3 = 241. The
            /// requested height is the tallest child's height.
            /// </summary>
            protected override SizeRequest OnMeasure(double widthConstraint, double heightConstraint)
            {
                var iconSize = uxActionNextIcon.Measure(widthConstraint, heightConstraint, MeasureFlags.IncludeMargins).Request;
                var statusSize = uxFingerprintStatus.Measure(widthConstraint - Spacing - iconSize.Width, heightConstraint, MeasureFlags.IncludeMargins).Request;
                var captionSize = uxFingerprintText.Measure(widthConstraint - Spacing - iconSize.Width - Spacing - statusSize.Width - StatusAllowance, heightConstraint, MeasureFlags.IncludeMargins).Request;

                var height = Math.Max(Math.Max(iconSize.Height, statusSize.Height), captionSize.Height);

                // The requested width is the sum of all three widths, both gaps and the allowance,
                // so the caption's measured width decides how wide the row asks to be.
                return new SizeRequest(new Size(iconSize.Width + Spacing + statusSize.Width + StatusAllowance + Spacing + captionSize.Width, height));
            }

            /// <summary>
            /// Children are measured again against the final width, and then offsetX walks leftward
            /// from the right edge. Using the figures from OnMeasure: the icon starts at 276, the
            /// offset drops to 270 after the gap, the status gets width 23 starting at 247, and the
            /// offset drops to 241 after the second gap. The caption then spans from 0 to 241.
            /// </summary>
            protected override void LayoutChildren(double x, double y, double width, double height)
            {
                var iconSize = uxActionNextIcon.Measure(width, height, MeasureFlags.IncludeMargins).Request;
                var statusSize = uxFingerprintStatus.Measure(width - Spacing - iconSize.Width, height, MeasureFlags.IncludeMargins).Request;
                var captionSize = uxFingerprintText.Measure(width - Spacing - iconSize.Width - Spacing - statusSize.Width - StatusAllowance, height, MeasureFlags.IncludeMargins).Request;

                var offsetX = width;

                offsetX -= iconSize.Width;
                // The measurements include margins, so each rectangle is shifted by the left and
                // top margins and shrunk by both margins on each axis. (height - childHeight)/2
                // centres the child vertically.
                uxActionNextIcon.Layout(new Rectangle(offsetX + uxActionNextIcon.Margin.Left, (height - iconSize.Height)/2 + uxActionNextIcon.Margin.Top, iconSize.Width - uxActionNextIcon.Margin.Left - uxActionNextIcon.Margin.Right, iconSize.Height - uxActionNextIcon.Margin.Top - uxActionNextIcon.Margin.Bottom));

                offsetX -= Spacing;

                offsetX -= statusSize.Width + StatusAllowance;
                uxFingerprintStatus.Layout(new Rectangle(offsetX + uxFingerprintStatus.Margin.Left, (height - statusSize.Height)/2 + uxFingerprintStatus.Margin.Top, statusSize.Width + StatusAllowance - uxFingerprintStatus.Margin.Left - uxFingerprintStatus.Margin.Right, statusSize.Height - uxFingerprintStatus.Margin.Top - uxFingerprintStatus.Margin.Bottom));

                offsetX -= Spacing;


                // The caption is anchored at the left edge, and its width is whatever offsetX has
                // left after the icon, the status and both gaps.
                uxFingerprintText.Layout(new Rectangle(uxFingerprintText.Margin.Left, (height - captionSize.Height)/2 + uxFingerprintText.Margin.Top, offsetX - uxFingerprintText.Margin.Left - uxFingerprintText.Margin.Right, captionSize.Height - uxFingerprintText.Margin.Top - uxFingerprintText.Margin.Bottom));
            }

            /// <summary>
            /// After the base handling, the layout also invalidates its own measure when a child's
            /// size request changes, such as the status switching between On and Off. This lets the
            /// containing grid size the row again.
            /// </summary>
            protected override void OnChildMeasureInvalidated()
            {
                base.OnChildMeasureInvalidated();
                InvalidateMeasure();
            }

            protected override void InvalidateMeasure()
            {
                base.InvalidateMeasure();
            }
        }
    }
}
