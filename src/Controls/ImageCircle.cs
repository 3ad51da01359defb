using Xamarin.Forms;

namespace MivoTro.Controls
{
    /// <summary>
    /// Image clipped to a circle with a border (drawn by the platform renderer).
    /// </summary>
    public class ImageCircle : Image
    {
        /// <summary>
        /// Defaults to 0; the value is only stored here, for the renderer to read when drawing the
        /// border.
        /// </summary>
        public static readonly BindableProperty BorderWidthProperty =
            BindableProperty.Create("BorderWidth", typeof(double), typeof(ImageCircle), 0d);

        // Gets or sets the width of the circular border.
        public double BorderWidth
        {
            get { return (double)GetValue(BorderWidthProperty); }
            set { SetValue(BorderWidthProperty, value); }
        }
    }
}
