#nullable enable
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

/// <summary>
/// Read-only dictionary over a fixed array, searched linearly on every lookup, so it suits only
/// small tables. The array is kept as passed, not copied, and duplicate keys are not rejected.
/// </summary>
internal sealed class ArrayDictionary<TKey, TValue> : IReadOnlyDictionary<TKey, TValue> {
    private readonly (TKey Key, TValue Value)[] entries;

    public ArrayDictionary((TKey Key, TValue Value)[] entries) {
        this.entries = entries;
    }

    public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator() {
        foreach (var (key, value) in entries) {
            yield return new KeyValuePair<TKey, TValue>(key, value);
        }
    }

    IEnumerator IEnumerable.GetEnumerator() {
        return GetEnumerator();
    }

    public int Count {
        get {
            return entries.Length;
        }
    }

    public bool ContainsKey(TKey key) {
        if (key != null) {
            foreach (var (entryKey, _) in entries) {
                // A null key never matches, and with duplicate keys the first entry in array order
                // wins.
                if (key.Equals(entryKey)) {
                    return true;
                }
            }
        }
        return false;
    }

    public bool TryGetValue(TKey key, [MaybeNullWhen(false)] out TValue value) {
        if (key != null) {
            foreach (var (entryKey, entryValue) in entries) {
                if (key.Equals(entryKey)) {
                    value = entryValue;
                    return true;
                }
            }
        }
        value = default;
        return false;
    }

    public TValue this[TKey key] {
        get {
            if (key != null) {
                foreach (var (entryKey, entryValue) in entries) {
                    if (key.Equals(entryKey)) {
                        return entryValue;
                    }
                }
            }
            // An absent or null key throws ArgumentException rather than KeyNotFoundException.
            throw new ArgumentException(StringTable.Lookup(-274344715));
        }
    }

    public IEnumerable<TKey> Keys {
        get {
            foreach (var (key, _) in entries) {
                yield return key;
            }
        }
    }

    public IEnumerable<TValue> Values {
        get {
            foreach (var (_, value) in entries) {
                yield return value;
            }
        }
    }
}
