/*
 * String helpers: joining items with a separator, null and blank tests as extension calls, and
 * parsing text to numbers with the invariant culture.
 */
using System;
using System.Globalization;
using System.Text;
using System.Collections.Generic;
using System.Linq;

namespace MivoTro.ExtensionMethods
{
    public static class StringExtensions
    {
        /// <summary>
        /// The separator is added only once the builder holds text, e.g. {1,2,3} with ',' gives
        /// "1,2,3", but {"","a"} gives "a", and an empty sequence gives an empty string.
        /// </summary>
        public static string JoinString<T>(this IEnumerable<T> enumeration, char seperator)
        {
            var seperatedString = new StringBuilder();
            foreach (var item in enumeration)
            {
                if (seperatedString.Length > 0)
                {
                    seperatedString.Append(seperator);
                }

                seperatedString.Append(item);
            }

            return seperatedString.ToString();
        }

        public static string NullToEmpty(this string? str) => str == null ? string.Empty : str;

        public static bool IsNullOrEmpty(this string? str) => string.IsNullOrEmpty(str);

        public static bool NotNullNorEmpty(this string? str) => !string.IsNullOrEmpty(str);

        public static bool IsNullOrWhiteSpace(this string? str) => string.IsNullOrWhiteSpace(str);

        public static bool NotNullNorWhiteSpace(this string? str) => !string.IsNullOrWhiteSpace(str);

        /// <summary>
        /// An empty string returns true because the loop never runs; Char.IsDigit also accepts
        /// non-ASCII decimal digits.
        /// </summary>
        public static bool IsDigit(this string str)
        {
            foreach (char c in str)
            {
                if (!Char.IsDigit(c))
                {
                    return false;
                }
            }
            return true;
        }

        public static bool ConvertToDouble(this string text, out double value)
        {
            //If the decimal separator is "," then we need to convert it to ".", because double.TryParse uses "." as default decimal separator
            if (text.NotNullNorEmpty())
            {
                // Every comma becomes a point, so "1,5" parses as 1.5, while "1,234.5" becomes
                // "1.234.5" and fails.
                text = text.Replace(",", ".");
            }

            // AllowDecimalPoint alone rejects signs, thousands separators and surrounding spaces,
            // so "-2" and " 3" return false.
            return double.TryParse(text, NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out value);
        }

        public static bool ConvertToInt(this string text, out int value)
        {
            // With AllowDecimalPoint, "5.0" parses as 5 but "5.5" is rejected, because only zero
            // fractional digits are allowed.
            return int.TryParse(text, NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out value);
        }

    }
}
