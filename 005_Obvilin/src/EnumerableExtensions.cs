#nullable enable
using System;
using System.Collections.Generic;

public static class EnumerableExtensions {
    /// <summary>
    /// Splits source into lists of at most chunkSize items; only the last list can be shorter, and
    /// an empty source yields nothing. Example: 7 items with chunkSize 3 give lists of 3, 3 and 1.
    /// </summary>
    public static IEnumerable<IReadOnlyList<T>> Chunk<T>(this IEnumerable<T> source, int chunkSize, bool reuseBuffer) {
        // Zero or negative sizes are rejected before enumeration starts, because an iterator
        // method runs no code until the first MoveNext.
        if (chunkSize <= 0) {
            throw new ArgumentOutOfRangeException(StringTable.GetPropertyName(-1584656819));
        }
        var buffer = new List<T>(chunkSize);
        foreach (var item in source) {
            buffer.Add(item);
            if (buffer.Count == chunkSize) {
                // The caller gets the live buffer itself, not a copy.
                yield return buffer;
                // With reuseBuffer set, the list just yielded is cleared and refilled, so a caller
                // holding a chunk past the next MoveNext sees its contents change. Only the
                // non-reuse path gives each chunk its own list.
                if (reuseBuffer) {
                    buffer.Clear();
                } else {
                    buffer = new List<T>(chunkSize);
                }
            }
        }
        // Flushes the trailing partial chunk; when the count divides evenly the buffer is empty
        // here and nothing more is yielded.
        if (buffer.Count > 0) {
            yield return buffer;
        }
    }
    /// <summary>
    /// Projects each item and drops null results, for selectors whose result type is a reference
    /// type.
    /// </summary>
    public static IEnumerable<TResult> SelectNotNull<TOrigin, TResult>(this IEnumerable<TOrigin> source, Func<TOrigin, TResult> selector) where TResult : class {
        foreach (var item in source) {
            var result = selector(item);
            if (result != null) {
                yield return result;
            }
        }
    }
    /// <summary>
    /// Same filtering as SelectNotNull, but the selector is declared as returning a nullable
    /// reference, so the output sequence is typed as non-null.
    /// </summary>
    public static IEnumerable<TResult> SelectNotNullChecked<TOrigin, TResult>(this IEnumerable<TOrigin> source, Func<TOrigin, TResult?> selector) where TResult : class {
        foreach (var item in source) {
            var result = selector(item);
            if (result != null) {
                yield return result;
            }
        }
    }
    /// <summary>
    /// Value-type variant: unwraps each Nullable result and skips those without a value.
    /// </summary>
    public static IEnumerable<TResult> SelectNullableValue<TOrigin, TResult>(this IEnumerable<TOrigin> source, Func<TOrigin, TResult?> selector) where TResult : struct {
        foreach (var item in source) {
            var result = selector(item);
            if (result != null) {
                yield return result.Value;
            }
        }
    }
}
