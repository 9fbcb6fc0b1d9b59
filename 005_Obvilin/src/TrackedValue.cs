using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;

public sealed class TrackedValue<T0> : StateObservable<T0>, IObservable<T0>, IAsyncEnumerable<T0>
{
    private readonly BehaviorSubject<ValueSample<T0>> samples;
    private readonly IObservable<T0> values;
    private readonly LifetimeScope scope;
    private readonly object gate;

    public TrackedValue(T0 initialValue, LifetimeScope? scope)
    {
        gate = new object();
        this.scope = scope;
        samples = new BehaviorSubject<ValueSample<T0>>(new ValueSample<T0>(initialValue, DateTime.UtcNow));
        values = samples.Select(sample => sample.Value());
        scope?.AddAction(samples.OnCompleted);
    }

    /// <summary>
    /// The lock orders Publish against Project, so a projection cannot start from a value that its
    /// sequence then skips or repeats.
    /// </summary>
    public void Publish(T0 value)
    {
        lock (gate)
        {
            samples.OnNext(new ValueSample<T0>(value, DateTime.UtcNow));
        }
    }

    public T0 Value() => samples.Value.Value();

    public DateTime LastUpdated => samples.Value.Timestamp();

    /// <summary>
    /// The selector runs once on the current value, inside the lock, to give the initial value;
    /// Skip(1) then keeps the replayed current value from being selected a second time.
    /// </summary>
    public StateObservable<TProjected> Project<TProjected>(Func<T0, TProjected> selector, LifetimeScope? lifetime = null)
    {
        lock (gate)
        {
            // Without an explicit lifetime, the projection shares this value's scope.
            var effectiveScope = lifetime ?? scope;
            var current = samples.Value.Value();
            var initial = selector(current);
            return new ObservableWrapper<TProjected>(values.Skip(1).Select(selector), initial, effectiveScope);
        }
    }

    public IAsyncEnumerator<T0> GetAsyncEnumerator(CancellationToken cancellationToken = default)
    {
        return values.ToAsyncEnumerable().GetAsyncEnumerator(cancellationToken);
    }

    public IDisposable Subscribe(IObserver<T0> observer)
    {
        return values.Subscribe(observer);
    }
}
