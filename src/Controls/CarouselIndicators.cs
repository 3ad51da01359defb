/*
 * Draws one fixed-size bar per item of ItemsSource in a horizontal row, coloured green at Position
 * and grey elsewhere. Assigning ItemsSource rebuilds the bars and then recolours them, while
 * changing Position only recolours the existing bars. Items are only counted, never displayed.
 * Changes inside a collection that is already assigned are not watched, so only assigning a new
 * ItemsSource changes the number of bars.
 */
using System.Collections;
using MivoTro.Controls.ApolloStyle;
using Xamarin.Forms;

namespace MivoTro.Controls
{
    /// <summary>
    /// A row of bars, one per item of ItemsSource, with the bar at Position highlighted.
    /// </summary>
    public class CarouselIndicators : StackLayout
    {
        public static readonly BindableProperty PositionProperty =
            BindableProperty.Create("Position", typeof(int), typeof(CarouselIndicators), 0,
                propertyChanged: (bindable, oldValue, newValue) => ((CarouselIndicators)bindable).UpdateSelection());

        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create("ItemsSource", typeof(IEnumerable), typeof(CarouselIndicators), null,
                propertyChanged: (bindable, oldValue, newValue) => ((CarouselIndicators)bindable).CreateIndicators());

        // Gets or sets the index of the highlighted indicator.
        public int Position
        {
            get { return (int)GetValue(PositionProperty); }
            set { SetValue(PositionProperty, value); }
        }

        // Gets or sets the items to show an indicator for.
        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        /// <summary>
        /// Read only when the bars are built, so a new size takes effect at the next ItemsSource
        /// assignment; IndicatorWidth behaves the same.
        /// </summary>
        public double IndicatorHeight { get; set; } = 3;

        public double IndicatorWidth { get; set; } = 20;

        public CarouselIndicators()
        {
            Orientation = StackOrientation.Horizontal;
            Spacing = 5;
        }

        void CreateIndicators()
        {
            Children.Clear();
            // Null leaves the row empty after the clear above.
            if (ItemsSource == null)
            {
                return;
            }

            foreach (var item in ItemsSource)
            {
                Children.Add(new BoxView { HeightRequest = IndicatorHeight, WidthRequest = IndicatorWidth, VerticalOptions = LayoutOptions.Center });
            }

            UpdateSelection();
        }

        void UpdateSelection()
        {
            for (var i = 0; i < Children.Count; i++)
            {
                // A Position outside 0 to Count-1, such as -1 or the item count, leaves every bar
                // grey.
                Children[i].BackgroundColor = i == Position ? ApolloColors.PrimaryBrightGreen : ApolloColors.PrimarySilverGray;
            }
        }
    }
}
