using System;
using System.Globalization;
using Xamarin.Forms;

namespace MivoTro.Converters
{
    /// <summary>
    /// Converts a string to whether it is null or empty; inverted, to whether it has text.
    /// </summary>
    public class StringNullOrEmptyConverter : IValueConverter
    {
        readonly bool _invert;

        public StringNullOrEmptyConverter(bool invert)
        {
            _invert = invert;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The value is turned into text first, so non-strings count by their ToString, and
            // null counts as empty. For example, "" gives true, or false when inverted.
            return string.IsNullOrEmpty(value?.ToString()) != _invert;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // One-way only; a two-way binding would throw here.
            throw new NotSupportedException();
        }
    }
}
