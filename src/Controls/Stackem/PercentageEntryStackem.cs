using System;
using Xamarin.Forms;
using MivoTro.Controls.ApolloStyle;

namespace MivoTro.Controls.Stackem
{
    /// <summary>
    /// Stackem for entering percentage values
    /// </summary>
    public class PercentageEntryStackem : NumericEntryStackem
    {
        /// <summary>
        /// Symbol to display next to percentage value.
        /// </summary>
        private Label uxPercent;

        public PercentageEntryStackem(bool allowNullValue = false) : base(allowNullValue)
        {
            // Sets a custom value range for the underlying numeric entry stackem.
            MinValue = 0m;
            // The stored value is a fraction, 0 to 1, and it is shown to the user as 0 to 100.
            MaxValue = 1m;
            // DecimalPlaces counts digits of the stored fraction; the displayed percentage shows
            // two fewer.
            DecimalPlaces = 2;

            CaptionViews.Add(uxPercent = new Label
            {
                HorizontalTextAlignment = TextAlignment.End,
                VerticalTextAlignment = TextAlignment.Center,
                TextColor = Color.Green,
                Text = "%"
            });
        }

        /// <summary>
        /// Converts the value to a display string
        /// </summary>
        protected override string ConvertValueToDisplay(decimal? value)
        {
            // For example, 0.25 with DecimalPlaces 2 shows as "25", and 0.1234 with DecimalPlaces
            // 4 shows as "12.34". Math.Max stops the precision going below zero when DecimalPlaces
            // is under 2.
            return (value != null) ? ((decimal)value * 100).ToString("F" + Math.Max(0, DecimalPlaces - 2)) : string.Empty;
        }

        /// <summary>
        /// Converts a display string to a value
        /// </summary>
        protected override decimal? ConvertDisplayToValue(string displayText)
        {
            decimal? value = base.ConvertDisplayToValue(displayText);
            // Divides the typed percentage back into a fraction, so "25" becomes 0.25. A null from
            // the base parse stays null.
            return value != null ? (decimal?)((decimal)value / 100m) : null;
        }
    }
}
