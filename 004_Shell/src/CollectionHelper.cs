using System;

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
}
