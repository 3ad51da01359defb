using Xamarin.Forms;
using MivoTro.Controls.ApolloStyle;

namespace MivoTro.Controls.Stackem
{
    /// <summary>
    /// Form element for editing a single line of simple text information.
    /// </summary>
    public class EntryStackem : SingleRowValueFieldStackem
    {
        /// <summary>
        /// The entry control for editing information.
        /// All 'value' Views are automatically arranged in a horizontal stack and stored within the
        /// ValueViews property in the ValueViews collection.
        /// </summary>
        protected Entry uxEntry;

        /// <summary>
        /// Gets or sets the automation id property of the inner entry control.
        /// </summary>
        public string EntryAutomationId
        {
            get
            {
                // Returns an empty string rather than null while there is no inner entry.
                return (uxEntry != null) ? uxEntry.AutomationId : string.Empty;
            }

            set
            {
                // Ignored while there is no inner entry, so an id assigned then is not kept for
                // later.
                if (uxEntry == null)
                    return;
                // Skips the write when the id is unchanged.
                if (uxEntry.AutomationId == value)
                    return;
                uxEntry.AutomationId = value;
            }
        }

        public EntryStackem()
        {
            ValueViews.Add(uxEntry = new Entry
            {
                WidthRequest = 70,
                HorizontalTextAlignment = TextAlignment.End,
                TextColor = ApolloColors.PrimaryBrightGreen,
                FontSize = ApolloFontSizes.Normal
            });
        }

        /// <summary>
        /// Handles the OnCaptionClicked event.
        /// </summary>
        protected override void OnCaptionClicked()
        {
            base.OnCaptionClicked();
            // Tapping the caption moves focus into the entry, unless the entry already has focus.
            if (!uxEntry.IsFocused)
                uxEntry.Focus();
        }
    }
}
