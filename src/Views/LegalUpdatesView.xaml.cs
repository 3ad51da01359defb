/*
 * Builds a consent page entirely in code. It stacks a green greeting header, a downward triangle,
 * an explanation, two tappable policy links, a checkbox row, a prompt and an accept button in one
 * column of eight grid rows. The page gets its data and actions only through bindings to its
 * BindingContext: UserName, AgreeCommand, ViewPrivacyPolicyCommand, ViewTermsOfUseCommand and
 * UserConsentRequired. The checkbox's Checked value and the button's enabled state are bound to
 * the same UserConsentRequired path.
 */
using Xamarin.Forms;
using MivoTro.Controls;
using MivoTro.Controls.ApolloStyle;

namespace MivoTro.Views
{
    public class LegalUpdatesView : BasePage
    {
        /// <summary>
        /// No BindingContext is set here, so every binding path below resolves against whatever
        /// context the page is later given.
        /// </summary>
        public LegalUpdatesView()
        {
            // Row 2 is the only Star row, so it takes the leftover height. The other seven rows
            // size to their content. The 20 bottom padding keeps the button off the screen edge.
            var grid = new Grid
            {
                ColumnSpacing = 0,
                RowSpacing = 0,
                Padding = new Thickness(0, 0, 0, 20),
                VerticalOptions = LayoutOptions.FillAndExpand,

                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Star },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                },
                
                ColumnDefinitions = { new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) } }
            };

            // These locals start unassigned and are filled by the Assign(out ...) calls inside the
            // initializers. They must all be set before the bindings and the gesture below use
            // them.
            ExtendedButton button;
            Label userLabel;
            LinkLabel privacyLabel, termsLabel;
            StackLayout termsLayout;
            // Row 0 is the header. Its first label reads "Hi," until the UserName binding supplies
            // the formatted greeting.
            grid.Children.Add(
                new StackLayout
                {
                    Padding = 0,
                    Spacing = 0,
                    BackgroundColor = ApolloColors.PrimaryBrightGreen,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Children =
                    {
                        new Label
                        {
                            Margin = new Thickness(10, 20, 10, 10),
                            Text = "Hi,",
                            HorizontalOptions = LayoutOptions.Center,
                            TextColor = Color.White,
                            FontAttributes = FontAttributes.Bold,
                            FontSize = 20
                        }.Assign(out userLabel),
                        new Label 
                        {
                            Margin = new Thickness(10, 15, 10, 5),
                            Text = "We have updated our T&C's and Privacy Policy." + System.Environment.NewLine + "In order to continue, please accept our T&C's and Privacy Policy.",
                            HorizontalOptions = LayoutOptions.Center,
                            HorizontalTextAlignment = TextAlignment.Center,
                            TextColor = Color.White,
                            FontSize = 15                            
                        }
                    }
                }, 0, 0);

            // The triangle uses the header's green, so it reads as a pointer hanging below the
            // header in row 1.
            grid.Children.Add(
                new ReverseTriangleView
                {
                    HeightRequest = 30,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Color = ApolloColors.PrimaryBrightGreen,
                    Padding = 0
                }, 0, 1);

            // Row 2 is the stretching Star row. VerticalOptions End pushes this text to the bottom
            // of that space, just above the links.
            grid.Children.Add(
                new Label
                {
                    Margin = new Thickness(10, 10, 10, 0),
                    Text = "By checking the box and proceeding to use Brightway Self Service, you accept and agree to our:",
                    TextColor = ApolloColors.PrimaryDarkGray,
                    FontSize = 15,
                    HorizontalTextAlignment = TextAlignment.Center,
                    LineBreakMode = LineBreakMode.WordWrap,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.End
                }, 0, 2);
            
            // Tapping this link runs the bound ViewTermsOfUseCommand.
            grid.Children.Add(
                new LinkLabel
                {
                    Margin = new Thickness(10, 10, 10, 10),
                    HorizontalOptions = LayoutOptions.Center,
                    Text = "T&C's",
                    FontSize = 15
                }.Assign(out termsLabel), 0, 3);
            
            // Tapping this link runs the bound ViewPrivacyPolicyCommand.
            grid.Children.Add(
                new LinkLabel
                {
                    Margin = new Thickness(10, 10, 10, 15),
                    HorizontalOptions = LayoutOptions.Center,
                    Text = "Privacy Policy",
                    FontSize = 15                    
                }.Assign(out privacyLabel), 0, 4);

            // The whole checkbox row is captured as termsLayout so a single tap handler can serve
            // the row.
            grid.Children.Add(
                new StackLayout
                {
                    Margin = 10,
                    Padding = 0,
                    Spacing = 0,
                    BackgroundColor = Color.White,
                    HorizontalOptions = LayoutOptions.Center,
                    Orientation = StackOrientation.Horizontal,
                    Children =
                    {
                        new StackLayout
                        {
                            // InputTransparent on this box and on the label lets touches pass
                            // through to termsLayout. Its tap recognizer does the toggling.
                            BackgroundColor = ApolloColors.PrimaryBrightGreen,
                            InputTransparent = true,
                            Padding = 10,
                            Children =
                            {
                                new CheckBox
                                {
                                    VerticalOptions = LayoutOptions.CenterAndExpand,
                                    HorizontalOptions = LayoutOptions.CenterAndExpand
                                }.Assign(out CheckBox uxAgreePrivacyPolicy)
                            }
                        },
                        new Label
                        {
                            Margin = new Thickness(10, 10, 10, 10),
                            Text = "I have read and agree to all the T&C's and Privacy Policy",
                            LineBreakMode = LineBreakMode.WordWrap,
                            VerticalTextAlignment = TextAlignment.Center,
                            TextColor = ApolloColors.PrimaryDarkGray,
                            FontSize = 15,
                            InputTransparent = true
                        }
                    }
                }.Assign(out termsLayout), 0, 5);

                // Row 6 holds a fixed prompt with no binding.
                grid.Children.Add(
                    new Label
                    {
                        Text = "Tap below to continue.",
                        HorizontalOptions = LayoutOptions.Center,
                        Margin = new Thickness(0,15,0,3),
                        TextColor = ApolloColors.PrimaryDarkGray,
                        FontSize = 15
                    }, 0, 6);

            // Row 7 holds the only button. It is captured so its command and enabled state can be
            // bound.
            grid.Children.Add(
                new ExtendedButton { Text = "Accept and Continue", Style = Sage.ButtonStyle, HorizontalOptions = LayoutOptions.Center, WidthRequest = 200 }.Assign(out button),  0, 7);

            // stringFormat replaces the static "Hi," text, so a UserName value fills {0} in "Hi
            // {0},".
            userLabel.SetBinding(Label.TextProperty, "UserName", stringFormat: "Hi {0},");
            button.SetBinding(Button.CommandProperty, "AgreeCommand");
            // The button's IsEnabled follows UserConsentRequired, the same path the checkbox below
            // binds. The button can only change state when that value changes.
            button.SetBinding(VisualElement.IsEnabledProperty, "UserConsentRequired");
            privacyLabel.SetBinding(LinkLabel.TappedCommandProperty, "ViewPrivacyPolicyCommand");
            termsLabel.SetBinding(LinkLabel.TappedCommandProperty, "ViewTermsOfUseCommand");

            // Checked reads its value from UserConsentRequired on the context.
            uxAgreePrivacyPolicy.SetBinding(CheckBox.CheckedProperty, "UserConsentRequired");
            // One tap is enough to toggle. The recognizer sits on the container because its
            // children pass input through.
            var tapGesture = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            tapGesture.Tapped += (sender, e) =>
            {
                // Flips the current Checked value on each tap, so two taps return the box to where
                // it started.
                uxAgreePrivacyPolicy.Checked = !uxAgreePrivacyPolicy.Checked;
            };

            termsLayout.GestureRecognizers.Add(tapGesture);

            // The grid is wrapped in a ScrollView so the eight rows stay reachable when the screen
            // is shorter than the content.
            Content = new ScrollView { VerticalOptions = LayoutOptions.FillAndExpand, HorizontalOptions = LayoutOptions.FillAndExpand, Content = grid };
        }
    }
}
