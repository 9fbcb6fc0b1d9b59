using System.Collections.Generic;

namespace Obvilin.Client
{
    internal static class DictionaryExtensions
    {
        /// <summary>
        /// The value under the key; a new, empty one is stored there first when there is none.
        /// </summary>
        public static TValue GetOrAddNew<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key) where TValue : new()
        {
            TValue value;
            if (!dictionary.TryGetValue(key, out value))
            {
                value = new TValue();
                dictionary.Add(key, value);
            }
            return value;
        }

        /// <summary>
        /// Stores the value under the key, replacing any value there.
        /// </summary>
        public static void AddOrUpdate<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, TValue value)
        {
            dictionary[key] = value;
        }
    }
}
