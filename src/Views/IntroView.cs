/*
 * Builds the intro screen: a full-screen background photo dimmed by a translucent overlay, a logo
 * near the top, and a "Get Started" button along the bottom whose command comes from the page's
 * binding context. A three-by-three grid does the layout, and several children span the whole grid
 * so they stack on top of each other.
 */
namespace MivoTro.Views
{
    using MivoTro.Controls;
    using MivoTro.Controls.ApolloStyle;
    using Xamarin.Forms;
    using Button = Xamarin.Forms.Button;

    public class IntroView : BasePage
    {
        private Button UxLoginButton;

        public IntroView()
        {
            // The two star rows split the height left after the auto-sized button row 20/80, and
            // the columns give a 5% margin on each side of a 90% centre column.
            var grid = new Grid 
            { 
                HorizontalOptions = LayoutOptions.FillAndExpand, 
                VerticalOptions = LayoutOptions.FillAndExpand,
                RowDefinitions = new RowDefinitionCollection 
                { 
                    new RowDefinition { Height = new GridLength(0.2, GridUnitType.Star) }, 
                    new RowDefinition { Height = new GridLength(0.8, GridUnitType.Star) },
                    new RowDefinition { Height = GridLength.Auto }
                },
                ColumnDefinitions = new ColumnDefinitionCollection 
                {
                    new ColumnDefinition { Width = new GridLength(0.05, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(0.9, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(0.05, GridUnitType.Star) }, 
                }
            };

            // The span bounds are exclusive, so columns 0 to 2 and rows 0 to 2 make the photo fill
            // the whole page behind everything else; Android gets the portrait image and every
            // other platform the landscape one.
            grid.Children.Add(new Image
            {
                VerticalOptions = LayoutOptions.FillAndExpand, 
                HorizontalOptions = LayoutOptions.FillAndExpand, 
                Source = Device.RuntimePlatform == Device.Android ? "IntroPortrait.png" : "IntroLandscape.png",
                Aspect = Aspect.AspectFill,
                Scale = 1.0
            }, 0, 3, 0, 3);
            // This is added after the photo, so it draws over it; black at half alpha darkens the
            // photo so the white logo and the button stay readable.
            grid.Children.Add(new StackLayout { BackgroundColor = Color.FromRgba(0, 0, 0, 0.5) }, 0, 3, 0, 3);
            // The logo sits in the centre column of the 80% row and is pinned to the top of that
            // row.
            grid.Children.Add(new Image
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Start,
                Aspect = Aspect.AspectFit,
                Source = "BannerLogo_W.png"
            }, 1, 1);
            // The button spans the full width of the auto-height bottom row; white at 75% alpha
            // lets some of the photo show through it.
            grid.Children.Add(UxLoginButton = new ExtendedButton
            {
                AutomationId = "UxLoginButton",
                Margin = new Thickness(10, 10),
                Text = "Get Started",
                BackgroundColor = Color.FromRgba(1, 1, 1, 0.75),
                TextColor = ApolloColors.PrimaryDarkGray,
                BorderWidth = 0.0,
                HorizontalOptions = LayoutOptions.FillAndExpand
            }, 0, 3, 2, 3);

            // The command is looked up by name on the page's binding context, so the button gets
            // no command unless that object has a SignInCommand property.
            UxLoginButton.SetBinding(Button.CommandProperty, "SignInCommand");

            Content = grid;
        }
    }
}
