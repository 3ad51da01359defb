/*
 * Reflection helpers that read a property path such as Order.Lines[2].Name from an object, plus a
 * null-aware equality test. GetPropertyValue walks the path one segment at a time through
 * ReadPropertyValue, and the TryGetPropertyValue variants turn its ArgumentException failures into
 * null or a default value.
 */
using System;
using System.Collections;
using System.Reflection;

namespace MivoTro.ExtensionMethods
{
    public static class ObjectExtensions
    {
        public static object GetPropertyValue(this object obj, string name)
        {
            if (obj == null) throw new ArgumentNullException(nameof(obj));
            if (name == null) throw new ArgumentNullException(nameof(name));
            if (name.Length <= 0) throw new ArgumentException("Value cannot be empty string", nameof(name));

            // Each dot-separated segment moves one level deeper; e.g. "Customer.Name" reads
            // Customer, then Name on that result.
            var parts = name.Split('.');
            for (var i = 0; i < parts.Length; i++)
            {
                int? index = null;
                string split = parts[i];
                // A segment such as Lines[2] splits into property Lines and index 2; int.Parse
                // throws FormatException for an index that is not a number.
                if (split.EndsWith("]"))
                {
                    var partSplit = split.TrimEnd(']').Split('[');
                    index = int.Parse(partSplit[1]);
                    split = partSplit[0];
                }

                // Once a segment yields null, the later segments also yield null instead of
                // throwing.
                obj = ReadPropertyValue(obj, split);
                if (index.HasValue)
                {
                    // Lists are indexed directly; other types go through their Item indexer, the
                    // name C# indexers have under reflection.
                    obj = obj is IList list
                        ? list[index.Value]
                        : ReadPropertyValue(obj, "Item", index.Value);
                }
            }

            return obj;
        }

        private static object? ReadPropertyValue(object? obj, string propertyName, params object[] index)
        {
            if (obj == null) return null;
            Type type = obj.GetType();
            // GetRuntimeProperty finds public properties, including inherited ones; a missing or
            // write-only property throws ArgumentException.
            var prop = type.GetRuntimeProperty(propertyName);
            if (prop == null)
            {
                throw new ArgumentException(
                    $"Property not exist in type '{type.FullName}'");
            }

            if (!prop.CanRead)
            {
                throw new ArgumentException(
                    $"Property is not readable in type '{type.FullName}'");
            }

            return index.Length == 0
                ? prop.GetValue(obj)
                : prop.GetValue(obj, index);
        }

        /// <summary>
        /// Catches ArgumentException and its subclasses, so a null object, an empty name or a
        /// missing property all return null.
        /// </summary>
        public static object? TryGetPropertyValue(this object obj, string name)
        {
            try
            {
                return obj.GetPropertyValue(name);
            }
            catch (ArgumentException) { }
            return null;
        }

        /// <summary>
        /// Returns null both when the path fails and when the value is not a T.
        /// </summary>
        public static T? TryGetPropertyValue<T>(this object obj, string name) where T : class
        {
            return obj.TryGetPropertyValue(name) as T;
        }

        public static T TryGetPropertyValue<T>(this object obj, string name, T defaultValue) where T : struct
        {
            var value = obj.TryGetPropertyValue(name);
            // A null value returns defaultValue; a value of another type makes the unboxing cast
            // throw InvalidCastException.
            return value == null ? defaultValue : (T)value;
        }

        /// <summary>
        /// Two nulls are equal, exactly one null is unequal, and otherwise T's Equals decides.
        /// </summary>
        public static bool NullableValueEquals<T>(this T? compareBy, T? compareTo)
            where T: class, IEquatable<T>
        {
            if (compareBy == null && compareTo == null)
            {
                return true;
            }

            if (compareBy == null || compareTo == null)
            {
                return false;
            }

            return compareBy.Equals(compareTo);
        }
    }
}
