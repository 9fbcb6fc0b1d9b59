/*
 * Removes entries from a ConcurrentDictionary by testing each key, or each value, with a caller's
 * predicate.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;

namespace Obvilin.ClientCommon
{
    public static class ConcurrentDictionaryCleaning
    {
        public static void CleanOutBasedOnKeyCheck<TKey, TValue>(this ConcurrentDictionary<TKey, TValue> concurrentDictionary, Predicate<TKey> whetherToRemove)
        {
            TValue removeAwayOutValue;
            // ToArray takes a snapshot first, so entries added after it are never tested.
            // TryRemove on a key already removed by another thread just returns false.
            foreach (var curKey in concurrentDictionary.Keys.ToArray())
            {
                if (whetherToRemove(curKey))
                {
                    concurrentDictionary.TryRemove(curKey, out removeAwayOutValue);
                }
            }
        }

        public static void CleanOutBasedOnValueCheck<TKey, TValue>(this ConcurrentDictionary<TKey, TValue> concurrentDictionary, Predicate<TValue> whetherToRemove, Func<TValue, TKey> keySelector)
        {
            TValue removeAwayOutValue;
            foreach (var curValue in concurrentDictionary.Values.ToArray())
            {
                if (whetherToRemove(curValue))
                {
                    // keySelector must map a value back to the key it is stored under; any other
                    // key removes a different entry, or nothing.
                    var curKey = keySelector(curValue);
                    concurrentDictionary.TryRemove(curKey, out removeAwayOutValue);
                }
            }
        }
    }
}
