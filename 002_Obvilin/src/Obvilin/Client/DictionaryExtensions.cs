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
        /// As ConcurrentDictionary.AddOrUpdate: stores addValue(key) when the key is absent,
        /// otherwise updateValue(key, old); returns the stored value.
        /// </summary>
        public static TValue AddOrUpdate<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, System.Func<TKey, TValue> addValue, System.Func<TKey, TValue, TValue> updateValue)
        {
            TValue value;
            value = dictionary.TryGetValue(key, out value) ? updateValue(key, value) : addValue(key);
            dictionary[key] = value;
            return value;
        }
    }
}
