using Xamarin.Forms;

namespace MivoTro.Controls
{
    /// <summary>
    /// Box with rounded corners and a border (drawn by the platform renderer).
    /// </summary>
    public class RoundedBox : BoxView
    {
        /// <summary>
        /// Defaults are Color.Default and 0; both are only stored here and read by the renderer
        /// that draws the box. ListCheckbox sets only the colour and keeps the zero width.
        /// </summary>
        public static readonly BindableProperty BorderColorProperty =
            BindableProperty.Create("BorderColor", typeof(Color), typeof(RoundedBox), Color.Default);

        public static readonly BindableProperty BorderWidthProperty =
            BindableProperty.Create("BorderWidth", typeof(double), typeof(RoundedBox), 0d);

        // Gets or sets the colour of the border.
        public Color BorderColor
        {
            get { return (Color)GetValue(BorderColorProperty); }
            set { SetValue(BorderColorProperty, value); }
        }

        // Gets or sets the width of the border.
        public double BorderWidth
        {
            get { return (double)GetValue(BorderWidthProperty); }
            set { SetValue(BorderWidthProperty, value); }
        }
    }
}
