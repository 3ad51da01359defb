using System;
using MivoTro.Enums;
using Xamarin.Forms;

namespace MivoTro.Controls
{
    /// <summary>
    /// Button with a maximum width and a truncation mode for text that does not fit.
    /// </summary>
    public class ExtendedButton : Button
    {
        public static readonly BindableProperty MaxWidthProperty =
            BindableProperty.Create("MaxWidth", typeof(double), typeof(ExtendedButton), double.PositiveInfinity);

        public static readonly BindableProperty TruncateModeProperty =
            BindableProperty.Create("TruncateMode", typeof(TextVisualTruncateMode), typeof(ExtendedButton), TextVisualTruncateMode.Default);

        // Gets or sets the widest the button may be measured.
        public double MaxWidth
        {
            get { return (double)GetValue(MaxWidthProperty); }
            set { SetValue(MaxWidthProperty, value); }
        }

        // Gets or sets where text that does not fit is cut (drawn by the platform renderer).
        public TextVisualTruncateMode TruncateMode
        {
            get { return (TextVisualTruncateMode)GetValue(TruncateModeProperty); }
            set { SetValue(TruncateModeProperty, value); }
        }

        protected override SizeRequest OnMeasure(double widthConstraint, double heightConstraint)
        {
            // Measuring against the smaller of the two widths caps the request: a 300 constraint
            // with MaxWidth 200 measures at 200, and the infinite default leaves the constraint
            // unchanged.
            return base.OnMeasure(Math.Min(widthConstraint, MaxWidth), heightConstraint);
        }
    }
}
