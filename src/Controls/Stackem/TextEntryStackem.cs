/*
 * Exposes the inherited entry's text as a two-way bindable Text property, plus pass-through
 * IsPassword and Keyboard settings. Changes from the binding are pushed into the entry, and text
 * typed in the entry is written back to Text. Both directions run through one shared
 * ReentrantPreventer.
 */
using MivoTro.Core;
using Xamarin.Forms;

namespace MivoTro.Controls.Stackem
{
    public class TextEntryStackem : EntryStackem
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create(
            nameof(Text), typeof(string), typeof(TextEntryStackem), null, BindingMode.TwoWay,
            null, TextPropertyBindingPropertyChanged);

        /// <summary>
        /// One instance serves both update directions, so a write from either side runs under the
        /// same guard as the update it causes on the other side.
        /// </summary>
        private ReentrantPreventer _textPropertyReentrantPreventer = new ReentrantPreventer();

        public TextEntryStackem()
        {
            uxEntry.TextChanged += UxEntry_TextChanged;
        }

        private static void TextPropertyBindingPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var stackem = (TextEntryStackem)bindable;
            stackem._textPropertyReentrantPreventer.Guard(() => stackem.uxEntry.Text = (string)newValue);
        }

        public string Text
        {
            get
            {
                return (string)GetValue(TextProperty);
            }
            // Only the entry's TextChanged handler sets Text from inside the class.
            private set
            {
                SetValue(TextProperty, value);
            }
        }

        public bool IsPassword
        {
            get
            {
                return uxEntry.IsPassword;
            }
            set
            {
                uxEntry.IsPassword = value;
            }
        }

        public Keyboard Keyboard
        {
            get
            {
                return uxEntry.Keyboard;
            }
            set
            {
                uxEntry.Keyboard = value;
            }
        }

        private void UxEntry_TextChanged(object sender, TextChangedEventArgs e)
        {
            _textPropertyReentrantPreventer.Guard(() => Text = e.NewTextValue);
        }
    }
}
