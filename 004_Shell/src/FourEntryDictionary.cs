#nullable enable
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

/// <summary>
/// Read-only dictionary with exactly four entries held in fields, which avoids an array and a loop.
/// </summary>
internal sealed class FourEntryDictionary<TKey, TValue> : IReadOnlyDictionary<TKey, TValue> {
    private readonly TKey key1;
    private readonly TValue value1;
    private readonly TKey key2;
    private readonly TValue value2;
    private readonly TKey key3;
    private readonly TValue value3;
    private readonly TKey key4;
    private readonly TValue value4;

    public FourEntryDictionary(TKey key1, TValue value1, TKey key2, TValue value2, TKey key3, TValue value3, TKey key4, TValue value4) {
        this.key1 = key1;
        this.value1 = value1;
        this.key2 = key2;
        this.value2 = value2;
        this.key3 = key3;
        this.value3 = value3;
        this.key4 = key4;
        this.value4 = value4;
    }

    public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator() {
        yield return new KeyValuePair<TKey, TValue>(key1, value1);
        yield return new KeyValuePair<TKey, TValue>(key2, value2);
        yield return new KeyValuePair<TKey, TValue>(key3, value3);
        yield return new KeyValuePair<TKey, TValue>(key4, value4);
    }

    IEnumerator IEnumerable.GetEnumerator() {
        return GetEnumerator();
    }

    public int Count {
        get {
            // Always 4, even if two of the keys are equal.
            return 4;
        }
    }

    public bool ContainsKey(TKey key) {
        if (key != null) {
            // Keys are compared in order 1 to 4 with the probe key's Equals, so a null key is
            // never found.
            return key.Equals(key1) || key.Equals(key2) || key.Equals(key3) || key.Equals(key4);
        }
        return false;
    }

    public bool TryGetValue(TKey key, [MaybeNullWhen(false)] out TValue value) {
        if (key != null) {
            // With duplicate keys the lowest-numbered slot wins, which keeps this consistent with
            // ContainsKey.
            if (key.Equals(key1)) {
                value = value1;
                return true;
            }
            if (key.Equals(key2)) {
                value = value2;
                return true;
            }
            if (key.Equals(key3)) {
                value = value3;
                return true;
            }
            if (key.Equals(key4)) {
                value = value4;
                return true;
            }
        }
        value = default;
        return false;
    }

    public TValue this[TKey key] {
        get {
            if (key != null) {
                if (key.Equals(key1)) {
                    return value1;
                }
                if (key.Equals(key2)) {
                    return value2;
                }
                if (key.Equals(key3)) {
                    return value3;
                }
                if (key.Equals(key4)) {
                    return value4;
                }
            }
            // A missing or null key throws ArgumentException rather than KeyNotFoundException.
            throw new ArgumentException(StringTable.Lookup(-274344181));
        }
    }

    public IEnumerable<TKey> Keys {
        get {
            yield return key1;
            yield return key2;
            yield return key3;
            yield return key4;
        }
    }

    public IEnumerable<TValue> Values {
        get {
            yield return value1;
            yield return value2;
            yield return value3;
            yield return value4;
        }
    }
}
