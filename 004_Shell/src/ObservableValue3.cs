using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;

/// <summary>
/// Holds the latest value with the time it was set; subscribers get the current value first, then
/// each later update.
/// </summary>
public sealed class ObservableValue3<T> : ObservableValue<T>, IObservable<T>, IAsyncEnumerable<T>
{
    private readonly BehaviorSubject<TimedValue<T>> _subject;
    private readonly IObservable<T> _values;
    private readonly ScopeLifetime _lifetime;
    private readonly object _lock = new object();

    public ObservableValue3(T value, ScopeLifetime lifetime)
    {
        _lifetime = lifetime ?? ScopeLifetime.GetGlobal();
        _subject = new BehaviorSubject<TimedValue<T>>(new TimedValue<T>(value, DateTime.UtcNow));
        _values = _subject.Select(x => x.Value);
        _lifetime.AddDisposeAction(_subject.OnCompleted);
    }

    public T Value => _subject.Value.Value;

    public ObservableValue<T> AsObservable()
    {
        return this;
    }

    public void Update(T value)
    {
        lock (_lock)
        {
            _subject.OnNext(new TimedValue<T>(value, DateTime.UtcNow));
        }
    }

    public DateTime Timestamp()
    {
        return _subject.Value.GetTimestamp();
    }

    public ObservableValue<TProjected> Project<TProjected>(Func<T, TProjected> selector, ScopeLifetime lifetime = null)
    {
        lock (_lock)
        {
            TProjected initial = selector(_subject.Value.Value);
            return new CachedObservable<TProjected>(_values.Skip(1).Select(selector), initial, lifetime ?? _lifetime);
        }
    }

    public IAsyncEnumerator<T> GetAsyncEnumerator(CancellationToken cancellationToken = default(CancellationToken))
    {
        return _values.ToAsyncEnumerable().GetAsyncEnumerator(cancellationToken);
    }

    public IDisposable Subscribe(IObserver<T> observer)
    {
        return _values.Subscribe(observer);
    }
}
