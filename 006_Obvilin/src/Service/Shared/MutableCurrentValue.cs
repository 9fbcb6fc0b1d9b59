/*
 * Holds a value that can be changed, read without locking and observed. A BehaviorSubject of
 * ValueAndChange keeps the latest value with its timestamp and replays it to each new subscriber.
 * Update works under a lock: it writes first to a field that Value and LastChanged read lock-free,
 * then to the subject. Projections and async enumeration are built on the same subject, and
 * Populate pushes an observable's items into any populatable value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Text;
using System.Threading;
using Obvilin.Core.Common;

namespace Obvilin.Service.Shared
{
    public class MutableCurrentValue<T> : IMutableCurrentValue<T>, IAsyncEnumerable<T>, IPopulatableValue<T>, ICustomDumpable
    {
        readonly BehaviorSubject<ValueAndChange<T>> _subject;
        private IObservable<T> _observable;
        private readonly Lifetime _resolvedLifetime;
        private ValueAndChange<T> _knownValueForWithoutLock;
        private int _subscriptions;

        internal BehaviorSubject<ValueAndChange<T>> GetUnderlyingSubject()
        {
            return _subject;
        }

        readonly object _lock = new object();

        public MutableCurrentValue(T value = default, Lifetime lifetime = null)
        {
            _resolvedLifetime = lifetime ?? Lifetime.Forever;
            var initialValue = new ValueAndChange<T>(value, DateTime.UtcNow);
            _knownValueForWithoutLock = initialValue;
            _subject = new BehaviorSubject<ValueAndChange<T>>(initialValue).DisposeWith(_resolvedLifetime);
            _observable = _subject.Select(v => v.Value).AsObservable();
        }

        public ICurrentValue<T> CurrentValue => this;

        public void Update(T value)
        {
            lock (_lock)
            {
                var valueAndChange = new ValueAndChange<T>(value, DateTime.UtcNow);
                // The field is written and fenced before OnNext, so a subscriber that reads Value
                // while it handles the notification already sees the new value.
                _knownValueForWithoutLock = valueAndChange;
                Thread.MemoryBarrier();
                _subject.OnNext(valueAndChange);
            }
        }

        public T Value
        {
            get
            {
                Thread.MemoryBarrier();
                var local = _knownValueForWithoutLock;
                return local.Value;
            }
        }

        public DateTime LastChanged
        {
            get
            {
                Thread.MemoryBarrier();
                var local = _knownValueForWithoutLock;
                return local.Changed;
            }
        }

        public ICurrentValue<TProjected> ToCurrentValue<TProjected>(Func<T, TProjected> projection,
            Lifetime lifetime = null)
        {
            lock (_lock)
            {
                // Reading the value and subscribing inside the new wrapper both happen under the
                // lock Update uses, so no update can slip in between; Skip(1) drops the replayed
                // value that was already projected. Example: with value 2 and projection x*10, the
                // result starts at 20 and becomes 30 only after Update(3).
                var currentKnown = _subject.Value.Value;
                var initialProjected = projection(currentKnown);
                return new CurrentValueFromObservable<TProjected>(
                    _observable.Skip(1)
                        .Select(projection), initialProjected, lifetime ?? _resolvedLifetime);
            }
        }

        public IAsyncEnumerator<T> GetAsyncEnumerator(CancellationToken cancellationToken = new CancellationToken())
        {
            // Enumeration starts with the current value, which the subject replays, and then
            // yields each update.
            return _observable.ToAsyncEnumerable().GetAsyncEnumerator(cancellationToken);
        }

        public IDisposable Subscribe(IObserver<T> observer)
        {
            lock (_lock)
            {
                _subscriptions++;
            }

            // Each observer first receives the current value; the subscription is also registered
            // with the resolved lifetime through DisposeWith.
            return _observable.Subscribe(observer).DisposeWith(_resolvedLifetime);
        }

        public void Dump(StringBuilder sb, ICustomDumpableContext context)
        {
            sb.Append("<MutableCurrentValue ");
            context.DumpObject(_subject.Value.Value);
            sb.Append(">");
        }
    }

    public static class MutableCurrentValueExtensions
    {
        public static IDisposable Populate<T,TPopulatable>(this IObservable<T> observable, TPopulatable value, Lifetime lifetime = null) where TPopulatable : IPopulatableValue<T>
        {
            var resolvedLifetime = lifetime ?? Lifetime.Forever;
            // Each item of the observable becomes an Update on value; the subscription is
            // registered with lifetime, or with Lifetime.Forever when none is given.
            return observable.Subscribe(v => value.Update(v)).DisposeWith(resolvedLifetime);
        }
    }
}
