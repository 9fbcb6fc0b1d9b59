using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

/// <summary>
/// Read-only dictionary of exactly two entries; Count is always 2 even when both keys are equal.
/// </summary>
internal sealed class FixedPairDictionary<TKey, TValue>
    : IReadOnlyDictionary<TKey, TValue>, IEnumerable<KeyValuePair<TKey, TValue>>, IEnumerable, IReadOnlyCollection<KeyValuePair<TKey, TValue>>
{
    private readonly TKey firstKey;
    private readonly TValue firstValue;
    private readonly TKey secondKey;
    private readonly TValue secondValue;

    public FixedPairDictionary(TKey firstKey, TValue firstValue, TKey secondKey, TValue secondValue)
    {
        this.firstKey = firstKey;
        this.firstValue = firstValue;
        this.secondKey = secondKey;
        this.secondValue = secondValue;
    }

    public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
    {
        yield return new KeyValuePair<TKey, TValue>(firstKey, firstValue);
        yield return new KeyValuePair<TKey, TValue>(secondKey, secondValue);
    }

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

    public int Count => 2;

    /// <summary>
    /// Matches use the key's own Equals, not an IEqualityComparer, so a null key is never found.
    /// </summary>
    public bool ContainsKey(TKey key)
    {
        if (key is not null)
        {
            return key.Equals(firstKey) || key.Equals(secondKey);
        }

        return false;
    }

    /// <summary>
    /// When both keys are equal, the first value wins.
    /// </summary>
    public bool TryGetValue(TKey key, [MaybeNullWhen(false)] out TValue value)
    {
        if (key is not null)
        {
            if (key.Equals(firstKey))
            {
                value = firstValue;
                return true;
            }

            if (key.Equals(secondKey))
            {
                value = secondValue;
                return true;
            }
        }

        // On a miss the out value is default, which is null for reference types.
        value = default!;
        return false;
    }

    public TValue this[TKey key]
    {
        get
        {
            if (key is not null)
            {
                if (key.Equals(firstKey))
                {
                    return firstValue;
                }

                if (key.Equals(secondKey))
                {
                    return secondValue;
                }
            }

#pragma warning disable CA1065
            // A missing or null key throws ArgumentException, not KeyNotFoundException as
            // Dictionary does.
            throw new ArgumentException(StringTable.Lookup(-274365670));
#pragma warning restore CA1065
        }
    }

    public IEnumerable<TKey> Keys
    {
        get
        {
            yield return firstKey;
            yield return secondKey;
        }
    }

    public IEnumerable<TValue> Values
    {
        get
        {
            yield return firstValue;
            yield return secondValue;
        }
    }
}
