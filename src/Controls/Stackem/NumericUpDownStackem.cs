/*
 * Adds "+" and "-" buttons to the caption area of a numeric entry, with null values disallowed.
 * Each click adds or subtracts 1 from Value. The base class's coerce callback then keeps the
 * result within MinValue and MaxValue and rounds it to DecimalPlaces, and its change callback
 * rewrites the entry text. For example, with MaxValue 10 and Value 10, "+" asks for 11, which is
 * coerced back to 10.
 */
using System;
using Xamarin.Forms;
using MivoTro.Controls.ApolloStyle;
namespace MivoTro.Controls.Stackem
{
    /// <summary>
    /// Numeric up down control that inherits from NumericEntryStackem with addition of NumericUpDown style buttons
    /// </summary>
    public class NumericUpDownStackem : NumericEntryStackem
    {
        private Button uxIncButton;
        private Button uxDecButton;

        /// <summary>
        /// Passing false disallows null, so the base coerce callback replaces a null Value with the
        /// default value.
        /// </summary>
        public NumericUpDownStackem() : base(false)
        {
            CaptionViews.Add(uxIncButton = new Button
            {
                BackgroundColor = Color.Transparent,
                TextColor = ApolloColors.PrimaryBrightGreen,
                BorderColor = ApolloColors.PrimaryBrightGreen,
                FontSize = ApolloFontSizes.Normal,
                BorderRadius = 5,
                BorderWidth = 1,
                WidthRequest = 50,
                HeightRequest = 35,
                Text = "+"
            });

            CaptionViews.Add(uxDecButton = new Button
            {
                BackgroundColor = Color.Transparent,
                TextColor = ApolloColors.PrimaryBrightGreen,
                FontSize = ApolloFontSizes.Normal,
                BorderColor = ApolloColors.PrimaryBrightGreen,
                BorderRadius = 5,
                BorderWidth = 1,
                WidthRequest = 50,
                HeightRequest = 35,
                Text = "-" });

            uxIncButton.Clicked += UxIncButton_Clicked;
            uxDecButton.Clicked += UxDecButton_Clicked;

            Value = DefaultValue;
        }

        /// <summary>
        /// Increases the value of the NumericUpDownStackem by 1
        /// </summary>
        private void UxIncButton_Clicked(object sender, EventArgs e)
        {
            // With MinValue 0 and Value 0, the "-" button's matching step asks for -1, which
            // coercion raises back to 0.
            int increaseFactor = 1;
            // When Value is null the click does nothing; there is no base to step from.
            if (Value != null)
            {
                this.Value = Value + increaseFactor;
            }
        }

        /// <summary>
        /// Decreases the value of the NumericUpDownStackem by 1
        /// </summary>
        private void UxDecButton_Clicked(object sender, EventArgs e)
        {
            int increaseFactor = 1;
            if (Value != null)
            {
                this.Value = Value - increaseFactor;
            }
        }
    }
}
