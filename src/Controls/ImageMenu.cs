using System;
using Xamarin.Forms;

namespace MivoTro.Controls
{
    /// <summary>
    /// Icon with a title for an action bar menu; tapping it raises Tapped.
    /// </summary>
    public class ImageMenu : Image
    {
        /// <summary>
        /// Text is only stored; this view itself draws no title.
        /// </summary>
        public static readonly BindableProperty TextProperty =
            BindableProperty.Create("Text", typeof(string), typeof(ImageMenu), null);

        // Event that is raised when the menu has been tapped.
        public event EventHandler Tapped;

        // Gets or sets the title of the menu.
        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public ImageMenu()
        {
            var tapGestureRecognizer = new TapGestureRecognizer();
            // The sender is this menu rather than the recognizer, and the tap's own arguments are
            // dropped.
            tapGestureRecognizer.Tapped += (sender, e) => Tapped?.Invoke(this, EventArgs.Empty);
            GestureRecognizers.Add(tapGestureRecognizer);
        }
    }
}
