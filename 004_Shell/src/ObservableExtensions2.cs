/*
 * Turns any observable into a current-value holder that starts with the given initial value and is
 * bound to a lifetime.
 */
using System;
using System.Reactive.Linq;
using Obvilin.Service.Shared;

public static class ObservableExtensions2
{
    public static ICurrentValue<T> ToRetainedObservable<T>(this IObservable<T> source, T initialValue, Lifetime lifetime)
    {
        return new CurrentValueFromObservable<T>(source, initialValue, lifetime);
    }
}
