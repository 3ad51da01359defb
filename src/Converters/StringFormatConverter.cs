/*
 * Formats a bound value into a fixed composite format string using the binding's culture; it works
 * one way only.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace MivoTro.Converters
{
    /// <summary>
    /// Formats the value with a composite format string, e.g. "User Name: {0}".
    /// </summary>
    public class StringFormatConverter : IValueConverter
    {
        readonly string _format;

        public StringFormatConverter(string format)
        {
            _format = format;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The value fills {0}; for example, the format "Total: {0}" with the value 5 gives
            // "Total: 5".
            return string.Format(culture, _format, value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Converting back throws, so the converter suits only one-way bindings.
            throw new NotSupportedException();
        }
    }
}
