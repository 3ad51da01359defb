/*
 * Builds an introduction page from a carousel of slides bound to IntroData, position indicators
 * and a Skip button, all placed in one grid. The carousel's Position is bound two-way and the
 * indicators read the same Position, so the slide shown and the highlighted indicator follow one
 * view model value. Each slide is drawn by the nested grid template from an item's Title, Message
 * and ImageSource, and the Skip button runs the context's SkipCommand.
 */
using System.ComponentModel;
using MivoTro.Controls;
using MivoTro.Controls.ApolloStyle;
using Xamarin.Forms;

namespace MivoTro.Views
{
    public class HelpIntroView : BasePage, INotifyPropertyChanged
    {
        public HelpIntroView()
        {
            var carouselView = new Xamarin.Forms.CarouselView
            {
                AutomationId = "uxCarouselView",
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                ItemTemplate = new DataTemplate(typeof(AppIntroCarouselDataTemplate))
            };

            var indicatorsView = new CarouselIndicators()
            {
                IndicatorHeight = 3,
                IndicatorWidth = 20,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.End
            };

            // Star rows share the height in the ratio 0.8 : 0.05 : 0.15; on a page 1000 units tall
            // that gives 800, 50 and 150.
            var grid = new Grid
            {
                Padding =0,
                RowDefinitions =
                {
                    new RowDefinition{Height = new GridLength(0.8, GridUnitType.Star)},
                    new RowDefinition{Height = new GridLength(0.05, GridUnitType.Star)},
                    new RowDefinition{Height = new GridLength(0.15, GridUnitType.Star)}
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition{Width = GridLength.Star}
                }
            };

            // Left 0, right 1, top 0, bottom 3: the carousel spans all three rows, so the
            // indicators and Skip button added later in rows 1 and 2 sit over its lower part.
            grid.Children.Add(carouselView, 0, 1, 0, 3);
            // This overload takes column then row, placing the indicators in column 0, row 1.
            grid.Children.Add(indicatorsView, 0, 1);


            var skipButton = new ExtendedButton()
            {
                AutomationId = "uxSkipButton",
                TextColor = ApolloColors.PrimaryBrightGreen,
                BackgroundColor = Color.White,
                Text = "Skip",
                FontAttributes = FontAttributes.Bold,
            };

            grid.Children.Add(skipButton, 0, 2);


            // Only Android centres the button; on other platforms it keeps its default fill
            // options within row 2.
            if (Device.RuntimePlatform == Device.Android)
            {
                skipButton.HorizontalOptions = LayoutOptions.Center;
                skipButton.VerticalOptions = LayoutOptions.Center;
            }

            Content = grid;

            //Binding sources
            carouselView.SetBinding(ItemsView.ItemsSourceProperty, "IntroData");
            // TwoWay writes a swipe back to the view model's Position and also moves the carousel
            // when Position changes on the view model side.
            carouselView.SetBinding(Xamarin.Forms.CarouselView.PositionProperty, "Position", BindingMode.TwoWay);
            indicatorsView.SetBinding(CarouselIndicators.PositionProperty, "Position");
            indicatorsView.SetBinding(CarouselIndicators.ItemsSourceProperty, "IntroData");
            skipButton.SetBinding(Button.CommandProperty, "SkipCommand");

            // Runs after the base constructor has set the light gray background, so this page ends
            // up white.
            BackgroundColor = Color.White;
        }

        /// <summary>
        /// The data template for the first screen the user sees when the app opens
        /// </summary>
        private class AppIntroCarouselDataTemplate : Grid
        {
            /// <summary>
            /// Row heights 0.10, 0.30, 0.15, 0.25 and 0.20 sum to 1; rows 0 and 4 get no children
            /// and only leave space above the image and below the body text.
            /// </summary>
            public AppIntroCarouselDataTemplate()
            {
                AutomationId = nameof(AppIntroCarouselDataTemplate);
                Padding = new Thickness(20, 20, 20, 0);
                RowSpacing = 0;
                HorizontalOptions = LayoutOptions.FillAndExpand;
                RowDefinitions = new RowDefinitionCollection
                {
                    new RowDefinition{Height = new GridLength(0.10, GridUnitType.Star)},
                    new RowDefinition{Height = new GridLength(0.30, GridUnitType.Star)},
                    new RowDefinition{Height = new GridLength(0.15, GridUnitType.Star)},
                    new RowDefinition{Height = new GridLength(0.25, GridUnitType.Star)},
                    new RowDefinition{Height = new GridLength(0.20, GridUnitType.Star)}
                };
                ColumnDefinitions = new ColumnDefinitionCollection
                {
                    new ColumnDefinition { Width = GridLength.Star }
                };

                var mainImage = new Image
                {
                    Aspect = Aspect.AspectFit,
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };

                var infoTitle = new Label
                {
                    TextColor = ApolloColors.PrimaryDarkGray,
                    FontSize = 20,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center,
                    LineBreakMode = LineBreakMode.WordWrap,
                    FontAttributes = FontAttributes.Bold
                };


                var infoBody = new Label
                {
                    TextColor = ApolloColors.PrimaryMidGray,
                    HorizontalOptions = LayoutOptions.Center,
                    LineBreakMode = LineBreakMode.WordWrap,
                    HorizontalTextAlignment = TextAlignment.Center,
                    FontSize = 15,
                };

                Children.Add(mainImage, 0, 1);
                Children.Add(infoTitle, 0, 2);
                Children.Add(infoBody, 0, 3);

                // These paths resolve against each IntroData item, which the carousel assigns as
                // the template's binding context.
                infoTitle.SetBinding(Label.TextProperty, "Title");
                infoBody.SetBinding(Label.TextProperty, "Message");

                mainImage.SetBinding(Image.SourceProperty, "ImageSource");
            }
        }
    }
}
