/*
 * Maps true to TrueObject and anything else, including null or a non-bool value, to FalseObject.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace MivoTro.Converters
{
    /// <summary>
    /// Converts a bool to TrueObject or FalseObject, and back.
    /// </summary>
    public class BooleanToObjectConverter<T> : IValueConverter
    {
        public T TrueObject { get; set; }

        public T FalseObject { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is bool && (bool)value ? TrueObject : FalseObject;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Converting back gives true only for a value equal to TrueObject; with TrueObject set
            // to false, a false value converts back to true.
            return Equals(value, TrueObject);
        }
    }
}
