/*
 * Read-only dictionary over exactly four key-value pairs stored in fields. A lookup compares the
 * key against each stored key in turn. Enumeration, Keys and Values all yield the pairs in
 * constructor order.
 */
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// An immutable dictionary with exactly four entries.
/// </summary>
internal sealed class FourEntryDictionary<TVType, TType> : IReadOnlyDictionary<TVType, TType>
{
    /// <summary>
    /// Four key fields paired with four value fields, matched by their position in the constructor.
    /// </summary>
    private readonly TVType pb;
    private readonly TType bv;
    private readonly TVType pl;
    private readonly TType lv;
    private readonly TVType ps;
    private readonly TType sv;
    private readonly TVType pt;
    private readonly TType tv;

    public FourEntryDictionary(
        TVType b, TType bv,
        TVType l, TType lv,
        TVType s, TType sv,
        TVType t, TType tv)
    {
        pb = b;
        this.bv = bv;
        pl = l;
        this.lv = lv;
        ps = s;
        this.sv = sv;
        pt = t;
        this.tv = tv;
    }

    public IEnumerator<KeyValuePair<TVType, TType>> GetEnumerator()
    {
        yield return new KeyValuePair<TVType, TType>(pb, bv);
        yield return new KeyValuePair<TVType, TType>(pl, lv);
        yield return new KeyValuePair<TVType, TType>(ps, sv);
        yield return new KeyValuePair<TVType, TType>(pt, tv);
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }

    /// <summary>
    /// Always 4, even if two of the stored keys are equal.
    /// </summary>
    public int Count => 4;

    public bool ContainsKey(TVType key)
    {
        // A null key never matches. The comparison calls Equals on the caller's key, so the
        // equality rules of that key's type decide.
        if (key == null)
        {
            return false;
        }

        var k = key;
        return k.Equals(pb) || k.Equals(pl) || k.Equals(ps) || k.Equals(pt);
    }

    public bool TryGetValue(TVType key, out TType value)
    {
        if (key != null)
        {
            var k = key;
            // Keys are checked in constructor order, so when keys repeat the earliest pair wins.
            // For example, with keys a, b, a, c, looking up a returns the first value.
            if (k.Equals(pb))
            {
                value = this.bv;
                return true;
            }

            if (k.Equals(pl))
            {
                value = lv;
                return true;
            }

            if (k.Equals(ps))
            {
                value = sv;
                return true;
            }

            if (k.Equals(pt))
            {
                value = tv;
                return true;
            }
        }

        // When the key is missing, value is left at its default.
        value = default;
        return false;
    }

    public TType this[TVType key]
    {
        get
        {
            if (key != null)
            {
                var k = key;
                if (k.Equals(pb))
                {
                    return bv;
                }

                if (k.Equals(pl))
                {
                    return lv;
                }

                if (k.Equals(ps))
                {
                    return sv;
                }

                if (k.Equals(pt))
                {
                    return tv;
                }
            }

            // A missing or null key throws ArgumentException here rather than
            // KeyNotFoundException.
            throw new ArgumentException("Invalid key");
        }
    }

    public IEnumerable<TVType> Keys
    {
        get
        {
            yield return pb;
            yield return pl;
            yield return ps;
            yield return pt;
        }
    }

    public IEnumerable<TType> Values
    {
        get
        {
            yield return this.bv;
            yield return lv;
            yield return sv;
            yield return tv;
        }
    }
}
