using Xamarin.Forms;

namespace MivoTro.Controls
{
    /// <summary>
    /// A downward-pointing triangle filling the view (drawn by the platform renderer).
    /// </summary>
    public class ReverseTriangleView : ContentView
    {
        /// <summary>
        /// Defaults to Color.Default; the value is only stored here, for the renderer that draws
        /// the triangle.
        /// </summary>
        public static readonly BindableProperty ColorProperty =
            BindableProperty.Create("Color", typeof(Color), typeof(ReverseTriangleView), Color.Default);

        // Gets or sets the colour of the triangle.
        public Color Color
        {
            get { return (Color)GetValue(ColorProperty); }
            set { SetValue(ColorProperty, value); }
        }
    }
}
