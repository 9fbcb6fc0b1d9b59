/*
 * Maps each key to a set of distinct values and creates the set on the first Add, so a value added
 * twice under one key is stored once; nothing here locks.
 */
using System.Collections.Generic;
using System.Linq;

namespace Obvilin.RelayCommunicationCommon;
public class MultiSetDictionary<TKey, TValue>
{
    private readonly Dictionary<TKey, HashSet<TValue>> _items = new();

    public void Add(TKey key, TValue value)
    {
        if (_items.TryGetValue(key, out HashSet<TValue> items))
        {
            items.Add(value);
        }
        else
        {
            HashSet<TValue> nv = new();
            nv.Add(value);
            _items[key] = nv;
        }
    }

    public IReadOnlyList<TValue> this[TKey key]
    {
        get
        {
            // Returns a copy as an array, and an empty list rather than an exception for an
            // unknown key.
            if (_items.TryGetValue(key, out HashSet<TValue> items)) return items.ToArray();
            return System.Array.Empty<TValue>();
        }
    }

    public IEnumerable<TKey> Keys => _items.Keys;

    public int Count => _items.Count;

    public void Clear()
    {
        _items.Clear();
    }
}
