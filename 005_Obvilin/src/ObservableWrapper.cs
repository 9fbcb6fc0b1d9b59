/*
 * Wraps an observable source as a state observable that always has a current value. The
 * constructor seeds an internal ObservableValue with the initial value, subscribes to the source
 * and registers that subscription with the given scope. Each source value reaches the internal
 * value through Fire. Reads, subscriptions, projections and async enumeration all delegate to that
 * internal value.
 */
using System;
using System.Reactive.Concurrency;
using System.Reactive.Linq;

public sealed class ObservableWrapper<T> : StateObservable<T>, IObservable<T>, System.Collections.Generic.IAsyncEnumerable<T>
{
    private readonly ObservableValue<T> subject;
    private readonly LifetimeScope scope;

    public ObservableWrapper(IObservable<T> source, T initialValue, LifetimeScope scope)
    {
        this.subject = new ObservableValue<T>(initialValue, scope);
        this.scope = scope;
        var subscription = source.Select(value => new ValueSample<T>(value, DateTime.UtcNow)).Subscribe(this.Fire);
        scope?.AddDisposable(subscription);
    }

    public StateObservable<T> AsObservable() => this.subject.AsObservable();

    public T Value() => this.subject.Value();

    public DateTime LastUpdated => this.subject.LastUpdated();

    public StateObservable<TProjected> Project<TProjected>(Func<T, TProjected> map, LifetimeScope newScope = null)
    {
        // A projection without its own scope falls back to this wrapper's scope.
        var effectiveScope = newScope ?? this.scope;

        return this.subject.Project(map, effectiveScope);
    }

    public System.Collections.Generic.IAsyncEnumerator<T> GetAsyncEnumerator(System.Threading.CancellationToken cancellationToken = default) => this.subject.GetAsyncEnumerator(cancellationToken);

    public IDisposable Subscribe(IObserver<T> observer) => this.subject.Subscribe(observer);

    private void Fire(ValueSample<T> observation) => this.subject.Update(observation.Value());
}
