/*
 * A value held in a BehaviorSubject that replays its latest value with a timestamp. Value and
 * LastChanged read the subject directly, Update serialises notifications with a lock, and
 * subscriptions are left for callers to dispose.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;

namespace Obvilin.Service.Shared
{
    public class MutableMetricValue<T> : ICurrentValue<T>, IAsyncEnumerable<T>
    {
        readonly BehaviorSubject<ValueAndChange<T>> _subject;
        readonly IObservable<T> _observable;
        readonly Lifetime _resolvedLifetime;
        readonly object _lock = new object();

        public MutableMetricValue(T value, Lifetime lifetime = null)
        {
            _resolvedLifetime = lifetime ?? Lifetime.Forever;
            _subject = new BehaviorSubject<ValueAndChange<T>>(new ValueAndChange<T>(value, DateTime.UtcNow))
                .DisposeWith(_resolvedLifetime);
            _observable = _subject.Select(v => v.Value).AsObservable();
        }

        public void Update(T value)
        {
            lock (_lock)
            {
                // The lock keeps OnNext calls from overlapping when Update runs on several
                // threads, as Rx observers expect.
                _subject.OnNext(new ValueAndChange<T>(value, DateTime.UtcNow));
            }
        }

        public T Value => _subject.Value.Value;

        public DateTime LastChanged => _subject.Value.Changed;

        public ICurrentValue<TProjected> ToCurrentValue<TProjected>(Func<T, TProjected> projection,
            Lifetime lifetime = null)
        {
            lock (_lock)
            {
                var resolvedLifetime = lifetime ?? _resolvedLifetime;
                // Reading the value and subscribing under the same lock as Update means Skip(1)
                // drops exactly the value that was used for initialProjected.
                var currentKnown = _subject.Value.Value;
                var initialProjected = projection(currentKnown);
                return new CurrentValueFromObservable<TProjected>(
                    _observable.Skip(1)
                        .Select(projection), initialProjected, resolvedLifetime);
            }
        }

        public IAsyncEnumerator<T> GetAsyncEnumerator(CancellationToken cancellationToken = new CancellationToken())
        {
            return _observable.ToAsyncEnumerable().GetAsyncEnumerator(cancellationToken);
        }

        public IDisposable Subscribe(IObserver<T> observer)
        {
            // New subscribers receive the current value from the subject at once and then each
            // update.
            return _observable.Subscribe(observer);
        }
    }
}
