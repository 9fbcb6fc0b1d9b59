using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using Obvilin.Service.Shared;

public static class CollectionSumExtensions
{
    /// <summary>
    /// The sum of the items' values, kept current as the collection and each item's value change;
    /// an empty collection sums to 0.
    /// </summary>
    public static ICurrentValue<int> SumOf<T>(this IObservable<IReadOnlyCollection<T>> source, Func<T, ICurrentValue<int>> select) =>
        source.Select(items => items.Count == 0
                ? Observable.Return(0)
                : items.Select(item => select(item).AsObservable()).CombineLatest(values => values.Sum()))
            .Switch()
            .ToCurrentValue(0);
}
