using Xamarin.Forms;

namespace MivoTro.Controls
{
    /// <summary>
    /// Label that can be drawn underlined.
    /// </summary>
    public class ExtendedLabel : Label
    {
        /// <summary>
        /// Defaults to false, so text is not underlined unless the property is set.
        /// </summary>
        public static readonly BindableProperty IsUnderlineProperty =
            BindableProperty.Create("IsUnderline", typeof(bool), typeof(ExtendedLabel), false);

        // Gets or sets a value indicating whether the text is underlined (drawn by the platform renderer).
        public bool IsUnderline
        {
            get { return (bool)GetValue(IsUnderlineProperty); }
            set { SetValue(IsUnderlineProperty, value); }
        }
    }
}
