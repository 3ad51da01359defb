using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MivoTro.Converters
{
    /// <summary>
    /// Factory of bool converters for bindings made in code.
    /// </summary>
    public static class BooleanConverter
    {
        // Gets a converter that turns true into false and false into true.
        public static IValueConverter InvertValue()
        {
            // Because ConvertBack compares with TrueObject, here false, the reverse direction also
            // inverts.
            return ToObject(false, true);
        }

        // Gets a converter that turns true into trueValue and false into falseValue.
        public static IValueConverter ToObject<T>(T trueValue, T falseValue)
        {
            return new BooleanToObjectConverter<T> { TrueObject = trueValue, FalseObject = falseValue };
        }
    }

    /// <summary>
    /// The XAML form of BooleanConverter: {converters:BooleanConverter InvertValue=true}.
    /// </summary>
    public class BooleanConverterExtension : IMarkupExtension
    {
        public bool InvertValue { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            // Without InvertValue this maps true to true and false to false.
            return InvertValue ? BooleanConverter.InvertValue() : BooleanConverter.ToObject(true, false);
        }
    }
}
