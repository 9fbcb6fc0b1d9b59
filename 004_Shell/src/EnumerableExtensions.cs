#nullable enable
using System.Collections.Generic;
using System.Linq;

public static class EnumerableExtensions
{
  /// <summary>
  /// Avoids copying when the source already is a read-only list; otherwise it is materialised into
  /// an array.
  /// </summary>
  public static IReadOnlyList<T> ToReadOnlyList<T> (this IEnumerable<T> enumerable) => enumerable is IReadOnlyList<T> result ? result : enumerable.ToArray();

  public static IEnumerable<T> WhereNotNull<T>(this IEnumerable<T?> enumerable) => enumerable.Where(o => o != null).OfType<T>();
}
