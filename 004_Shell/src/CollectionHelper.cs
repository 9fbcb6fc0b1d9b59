using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Comparisons on arrays the views and key lookups share.
/// </summary>
internal static class CollectionHelper
{
    /// <summary>
    /// True when both arrays hold the same bytes in the same order; two nulls are equal.
    /// </summary>
    internal static bool SequenceEquals(byte[]? first, byte[]? second)
    {
        if (first is null || second is null)
            return first is null && second is null;
        return first.AsSpan().SequenceEqual(second);
    }

    /// <summary>
    /// True when the sequence holds at least one item.
    /// </summary>
    internal static bool HasItems<T>(this IEnumerable<T> items)
    {
        return items.Any();
    }
}
