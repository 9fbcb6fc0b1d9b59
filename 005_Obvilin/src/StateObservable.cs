using System;
using System.Collections.Generic;

/// <summary>
/// A value that always has a current state and pushes every change to its subscribers.
/// </summary>
public interface StateObservable<T> : IObservable<T>, IAsyncEnumerable<T>
{
    T Value();

    T GetCurrent() => Value();

    T GetValue() => Value();

    StateObservable<TProjected> Project<TProjected>(Func<T, TProjected> selector, LifetimeScope scope = null);
}
