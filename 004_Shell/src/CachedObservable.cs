/*
 * Wraps an inner observable value and forwards reads, timestamps, subscriptions and async
 * enumeration straight to it, so the wrapper keeps no state of its own beyond a default scope
 * lifetime. Incoming timed values are unwrapped and pushed into the inner value, and their
 * timestamp is dropped.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;

public sealed partial class CachedObservable<T> : ObservableValue<T>, IObservable<T>, IAsyncEnumerable<T>
{
    private readonly ObservableValue3<T> inner;
    private readonly ScopeLifetime lifetime;

    public ObservableValue<T> AsObservable()
    {
        return this.inner.eee();
    }

    public T Value
    {
        get
        {
            return this.inner.Value;
        }
    }

    [SpecialName]
    public DateTime GetLastUpdated()
    {
        return this.inner.GetLastUpdated();
    }

    public ObservableValue<TProjected> SelectOn<TProjected>(Func<T, TProjected> selector, ScopeLifetime lifetime = null)
    {
        // A lifetime passed by the caller wins; otherwise the projection is tied to this wrapper's
        // own lifetime.
        ScopeLifetime effectiveLifetime = lifetime ?? this.lifetime;
        return this.inner.SelectOn(selector, effectiveLifetime);
    }

    public IAsyncEnumerator<T> GetAsyncEnumerator(CancellationToken cancellationToken = default)
    {
        return this.inner.GetAsyncEnumerator(cancellationToken);
    }

    public IDisposable Subscribe(IObserver<T> observer)
    {
        return this.inner.Subscribe(observer);
    }

    private void OnTimedValue(TimedValue<T> timedValue)
    {
        this.inner.Update(timedValue.Value);
    }
}
