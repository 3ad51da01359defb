using System;
using Xamarin.Forms;
using MivoTro.Controls.ApolloStyle;
using MivoTro.Utility;

namespace MivoTro.Controls.Stackem
{
    /// <summary>
    /// Stackem for navigating between pages in an app.
    /// </summary>
    public class NavigationActionStackem : Stackem
    {
        /// <summary>
        /// Clicked event which passes on events that happen to inner controls.
        /// </summary>
        public event EventHandler<EventArgs> Clicked
        {
            // Handlers are kept in _clickedEvent rather than an ordinary delegate field, and each
            // one is raised through RaiseEvent.
            add { _clickedEvent.Add(value); }
            remove { _clickedEvent.Remove(value); }
        }

        /// <summary>
        /// Function to execute when this stackem is clicked.
        /// </summary>
        private WeakEvent<EventArgs>.Source _clickedEvent = new WeakEvent<EventArgs>.Source();

        /// <summary>
        /// The icon to show for navigating to another page.
        /// </summary>
        public ImageSource ActionIcon
        {
            get { return uxActionIcon.Source; }
            set
            {
                // Only reassigns the source when it differs from the current one.
                if (uxActionIcon.Source != value)
                {
                    uxActionIcon.Source = value;
                    // The icon is hidden whenever it has no source, so it takes no space in the
                    // caption.
                    uxActionIcon.IsVisible = uxActionIcon.Source != null;
                }
            }
        }

        /// <summary>
        /// The internal icon control for navigating to another page.
        /// </summary>
        private Image uxActionIcon;

        public NavigationActionStackem()
        {
            BackgroundColor = Color.White;

            CaptionViews.Add(uxActionIcon = new Image
            {
                HeightRequest = ApolloImageSizes.StandardIcon,
                WidthRequest = ApolloImageSizes.StandardIcon
            });
            // The tap recognizer sits only on the icon; taps on the caption arrive through
            // OnCaptionClicked.
            TapGestureRecognizer recognizer = new TapGestureRecognizer();
            recognizer.Tapped += TapGestureRecognizer_Tapped;
            uxActionIcon.GestureRecognizers.Add(recognizer);
        }

        /// <summary>
        /// Raised when this stackem is clicked.
        /// </summary>
        protected virtual void OnClicked()
        {
            // Raised with this stackem as sender and EventArgs.Empty.
            _clickedEvent.RaiseEvent(this, EventArgs.Empty);
        }

        /// <summary>
        /// Raised when the caption element is clicked.
        /// </summary>
        protected override void OnCaptionClicked()
        {
            base.OnCaptionClicked();
            // Caption clicks and icon taps both end up in OnClicked, so a subclass overrides that
            // single method to react to either.
            OnClicked();
        }

        /// <summary>
        /// Handles the click gesture on the action icon.
        /// </summary>
        /// <param name="sender">The sender of the event.</param>
        /// <param name="e">Tap information.</param>
        private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            OnClicked();
        }
    }
}
