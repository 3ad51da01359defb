using System.Linq;
using Xamarin.Forms;

namespace MivoTro.Controls
{
    /// <summary>
    /// Entry that can be limited to digits only.
    /// </summary>
    public class ExtendedEntry : Entry
    {
        /// <summary>
        /// Turning the flag on also strips non-digits already typed.
        /// </summary>
        public static readonly BindableProperty IsDigitInputProperty =
            BindableProperty.Create("IsDigitInput", typeof(bool), typeof(ExtendedEntry), false,
                propertyChanged: (bindable, oldValue, newValue) => ((ExtendedEntry)bindable).FilterDigits());

        // Gets or sets a value indicating whether only the digits 0-9 are accepted.
        public bool IsDigitInput
        {
            get { return (bool)GetValue(IsDigitInputProperty); }
            set { SetValue(IsDigitInputProperty, value); }
        }

        public ExtendedEntry()
        {
            TextChanged += (sender, e) => FilterDigits();
        }

        void FilterDigits()
        {
            var text = Text;
            // Setting Text raises TextChanged again; the All check ends that second pass because
            // the filtered text has only digits. Null text is left alone.
            if (IsDigitInput && text != null && !text.All(char.IsAsciiDigit))
            {
                Text = new string(text.Where(char.IsAsciiDigit).ToArray());
            }
        }
    }
}
