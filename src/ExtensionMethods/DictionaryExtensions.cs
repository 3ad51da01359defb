using System;
using System.Collections.Generic;

namespace MivoTro.ExtensionMethods
{
    public static class DictionaryExtensions
    {
        /// <summary>
        /// Gets the value associated with the specified key if found, otherwise returns the default value.
        /// </summary>
        /// <typeparam name="TKey">Type of the keys</typeparam>
        /// <typeparam name="TValue">Type of the values</typeparam>
        /// <param name="dictioanry">Dictionary</param>
        /// <param name="key">Key to find</param>
        /// <param name="defaultValue">Default value to use for missing key</param>
        /// <returns>The value if key found, otherwise the default value.</returns>
        public static TValue GetValueOrDefault<TKey, TValue>(this Dictionary<TKey, TValue> dictioanry, TKey key, TValue defaultValue = default)
        {
            return dictioanry.GetValueOrDefault(key, k => defaultValue);
        }

        /// <summary>
        /// Gets the value associated with the specified key if found, otherwise invoke the value getter and use the result instead.
        /// </summary>
        /// <typeparam name="TKey">Type of the keys</typeparam>
        /// <typeparam name="TValue">Type of the values</typeparam>
        /// <param name="dictioanry">Dictionary</param>
        /// <param name="key">Key to find</param>
        /// <param name="defaultValueGetter">Default value getter</param>
        public static TValue GetValueOrDefault<TKey, TValue>(this Dictionary<TKey, TValue> dictioanry, TKey key, Func<TKey, TValue> defaultValueGetter)
        {
            // The getter runs only on a miss. Its result is returned but not stored, so it runs
            // again on every miss.
            if (dictioanry.TryGetValue(key, out TValue value))
            {
                return value;
            }

            return defaultValueGetter.Invoke(key);
        }

        /// <summary>
        /// Stores the new instance on a miss, so later calls return that same object. A null key
        /// throws.
        /// </summary>
        public static TValue GetValueOrAddNew<TKey, TValue>(this Dictionary<TKey, TValue> dictioanry, TKey key)
            where TValue : new()
        {
            if (!dictioanry.ContainsKey(key))
            {
                dictioanry.Add(key, new TValue());
            }

            return dictioanry[key];
        }

        /// <summary>
        /// The creator runs at most once per missing key, and its result is stored.
        /// </summary>
        public static TValue GetValueOrAddNew<TKey, TValue>(this Dictionary<TKey, TValue> dictioanry, TKey key, Func<TKey, TValue> valueCreator)
        {
            if (!dictioanry.ContainsKey(key))
            {
                dictioanry.Add(key, valueCreator.Invoke(key));
            }

            return dictioanry[key];
        }
    }
}
