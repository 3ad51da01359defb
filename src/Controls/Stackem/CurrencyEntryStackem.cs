/*
 * A numeric entry field fixed to non-negative values with two decimal places, shown with a "$"
 * label in its caption area.
 */
using Xamarin.Forms;

namespace MivoTro.Controls.Stackem
{
    public class CurrencyEntryStackem : NumericEntryStackem
    {
        private Label uxCurrency;

        public CurrencyEntryStackem(bool allowNullValue = false)
            : base(allowNullValue)
        {
            // Sets the base class's lower bound to zero and its decimal places to two.
            MinValue = 0;
            DecimalPlaces = 2;

            // The "$" label is added after the base caption views.
            CaptionViews.Add(uxCurrency = new Label
            {
                HorizontalTextAlignment = TextAlignment.End,
                VerticalTextAlignment = TextAlignment.Center,
                TextColor = Controls.ApolloStyle.ApolloColors.PrimaryBrightGreen,
                FontSize = Controls.ApolloStyle.ApolloFontSizes.Normal,
                Text = "$"
            });
        }
    }
}
