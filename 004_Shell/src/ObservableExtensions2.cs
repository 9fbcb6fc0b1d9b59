using System;
using System.Reactive.Linq;

public static class ObservableExtensions2
{
    /// <summary>
    /// The initial value is what readers see until the source emits.
    /// </summary>
    public static ObservableValue<T> ToRetainedObservable<T>(this IObservable<T> source, T initialValue, ScopeLifetime lifetime)
    {
        return new CachedObservable<T>(source, initialValue, lifetime);
    }
}
