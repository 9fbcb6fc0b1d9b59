/*
 * Turns observables into current values that keep a latest value and announce its changes.
 * CurrentValueFromObservable feeds each item of its source into a private MutableCurrentValue and
 * passes all reads and subscriptions to it, and the static helpers build fixed values from it.
 * SerialCurrentValue keeps one MutableCurrentValue as its public face and lets callers swap the
 * series that feeds it. Each Succeed disposes the previous sub-lifetime, increments a generation
 * counter under a lock and subscribes to the new series, whose items are applied only while their
 * generation is current.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reflection;
using System.Text;
using System.Threading;
using Obvilin.Core.Common;
using static System.Threading.Interlocked;
using static System.Threading.LazyInitializer;

namespace Obvilin.Service.Shared
{
    public static class CurrentValueObservablesExtensions
    {
        /// <summary>
        /// Until the source emits, the value is initialValue, which defaults to default(T); a null
        /// lifetime falls back to Lifetime.Forever.
        /// </summary>
        public static ICurrentValue<T> ToCurrentValue<T>(this IObservable<T> obs, T initialValue = default,
            Lifetime lifetime = null) => new CurrentValueFromObservable<T>(obs, initialValue, lifetime);
    }

    public static class CurrentValue
    {
        /// <summary>
        /// Observable.Never neither emits nor completes, so onlyValue stays the value and
        /// LastChanged stays the construction time.
        /// </summary>
        public static ICurrentValue<T> Unchanging<T>(T onlyValue) =>
            new CurrentValueFromObservable<T>(Observable.Never<T>(), onlyValue);

        public static ICurrentValue<IReadOnlyList<T>> UnchangingEmptyList<T>() =>
            new CurrentValueFromObservable<IReadOnlyList<T>>(Observable.Never<IReadOnlyList<T>>(),
                Array.Empty<T>());
    }

    public class CurrentValueFromObservable<T> : ICurrentValue<T>
    {
        private readonly MutableCurrentValue<T> _mutableCurrentValue;
        private readonly Lifetime _resolvedLifetime;

        public CurrentValueFromObservable(IObservable<T> sourceObservable, T initialValue, Lifetime lifetime = null)
        {
            _resolvedLifetime = lifetime ?? Lifetime.Forever;
            _mutableCurrentValue = new MutableCurrentValue<T>(initialValue, _resolvedLifetime);
            // Each item becomes an Update on the inner value, so LastChanged is the time the item
            // was applied; the subscription is registered with the resolved lifetime.
            sourceObservable.Select(v => new ValueAndChange<T>(v, DateTime.UtcNow))
                .Subscribe(item => { _mutableCurrentValue.Update(item.Value); })
                .DisposeWith(_resolvedLifetime);
        }

        public ICurrentValue<T> CurrentValue => _mutableCurrentValue.CurrentValue;
        public T Value => _mutableCurrentValue.Value;
        public DateTime LastChanged => _mutableCurrentValue.LastChanged;

        public ICurrentValue<TProjected> ToCurrentValue<TProjected>(Func<T, TProjected> projection,
            Lifetime lifetime = null)
        {
            var resolvedLifetime = lifetime ?? _resolvedLifetime;
            return _mutableCurrentValue.ToCurrentValue(projection, resolvedLifetime);
        }

        public IAsyncEnumerator<T> GetAsyncEnumerator(CancellationToken cancellationToken = new CancellationToken())
        {
            return _mutableCurrentValue.GetAsyncEnumerator(cancellationToken);
        }

        public IDisposable Subscribe(IObserver<T> observer)
        {
            return _mutableCurrentValue.Subscribe(observer);
        }
    }

    /// <summary>
    /// Value, LastChanged, Subscribe, enumeration, projection and Dump all go through
    /// _resolvedSource, so one subscription keeps working across every Succeed; only the hidden
    /// subscription to the current series is replaced.
    /// </summary>
    public class SerialCurrentValue<T> : ICurrentValue<T>, IAsyncEnumerable<T>, ICustomDumpable
    {
        /// <summary>
        /// Counts swaps. Each series subscription captures the generation it was made at and
        /// applies items only while that still matches. Example: after two Succeed calls the count
        /// is 2, so a late item from the first replacement, made at generation 1, is dropped.
        /// </summary>
        private volatile int _generation = 0;
        private readonly MutableCurrentValue<T> _resolvedSource;
        private Action<(T Item, int Generation)> _debugProbeOnItem;
        private Action<(ICurrentValue<T> newCurrentValue, int Generation)> _debugProbeBeforeSucceed;

        private Action<(ICurrentValue<T> newCurrentValue, int Generation, long Subscriptions)>
            _debugProbeOnSucceedSubscription;

        private Action<(ICurrentValue<T> newCurrentValue, int Generation, long Subscriptions)>
            _debugProbeOnSucceedDispose;

        private readonly Lifetime _resolvedLifetime;
        /// <summary>
        /// Sub-lifetime that owns the subscription to the current series; each Succeed replaces it
        /// under _lock, and it is set to Lifetime.AlreadyEnded once the outer lifetime has ended.
        /// </summary>
        private Lifetime _currentSub;
        private bool _isLampStatusType;
        readonly object _lock = new object();

        /// <summary>
        /// Priority 1 makes the compiler prefer this constructor when an argument fits both
        /// constructors, for example when T is itself a current-value type, so the argument is
        /// stored as the value rather than subscribed to.
        /// </summary>
        [System.Runtime.CompilerServices.OverloadResolutionPriority(1)]
        public SerialCurrentValue(T initialValue = default, Lifetime lifetime = null)
        {
            _resolvedLifetime = lifetime ?? Lifetime.Forever;
            _resolvedSource = new MutableCurrentValue<T>(initialValue, _resolvedLifetime);

            // Nothing is subscribed yet, so the value stays initialValue until the first Succeed,
            // which disposes this placeholder sub-lifetime.
            var subLifetime = _resolvedLifetime.SubLifetime();
            _currentSub = subLifetime;

            if (typeof(T).Name.EndsWith("ILampStatus"))
            {
                _isLampStatusType = true;
            }
        }

        public SerialCurrentValue(ICurrentValue<T> firstSeries, Lifetime lifetime = null)
        {
            _resolvedLifetime = lifetime ?? Lifetime.Forever;
            // Seeding from firstSeries.Value makes Value correct before any item arrives; the
            // series is then subscribed at generation 0.
            _resolvedSource = new MutableCurrentValue<T>(firstSeries.Value, _resolvedLifetime);

            var subLifetime = _resolvedLifetime.SubLifetime();
            _currentSub = subLifetime;
            SubscribeWithinLockOrConstructor(firstSeries, subLifetime, _generation);
        }

        internal Probes Probe => new Probes(this);

        /// <summary>
        /// Must run under _lock or in a constructor, so the generation passed in and the
        /// subscription made cannot interleave with another swap; the subscription is registered
        /// with subLifetime.
        /// </summary>
        private void SubscribeWithinLockOrConstructor(ICurrentValue<T> newSeries, Lifetime subLifetime, int generation)
        {
            _debugProbeBeforeSucceed?.Invoke((newSeries, generation));
            newSeries
                .DoOnSubscribe(
                    t => _debugProbeOnSucceedSubscription?.Invoke((newSeries, generation, t)),
                    t => _debugProbeOnSucceedDispose?.Invoke((newSeries, generation, t)))
                .Subscribe(v =>
                {
                    _debugProbeOnItem?.Invoke((v, _generation));
                    // The volatile read sees a later swap at once, so items from an old series are
                    // ignored even while that series' disposal is still under way.
                    if (_generation == generation)
                    {
                        _resolvedSource.Update(v);
                    }
                })
                .DisposeWith(subLifetime);
        }

        public ICurrentValue<T> CurrentValue => this;

        /// Succeed this ICurrentValue with a new series (after this one is disposed or has finished).
        /// It is inconsistent to make this ICurrentValue "skip" the values of the new series since
        /// it's already transitioned to having the current value of the new one (even though it won't
        /// announce so until the first new value). If you don't want that, just dispose of this
        /// SerialCurrentValue instead of calling Succeed.
        public void Succeed(ICurrentValue<T> newSeries)
        {
            // After the outer lifetime ends, newSeries is ignored: the current sub-lifetime is
            // disposed and replaced with Lifetime.AlreadyEnded, and nothing is subscribed.
            if (_resolvedLifetime.HasEnded)
            {
                lock (_lock)
                {
                    _currentSub.Dispose();
                    _currentSub = Lifetime.AlreadyEnded;
                }

                return;
            }

            Lifetime subLifetimeCapture;
            lock (_lock)
            {
                // The old series' subscription is disposed before the new sub-lifetime is made;
                // any of its items still in flight are filtered out by the generation check.
                _currentSub.Dispose();

                var subLifetime = _resolvedLifetime.SubLifetime();
                subLifetimeCapture = subLifetime;
                _currentSub = subLifetime;
            }

            // The lock is released before the private overload takes it again; if another Succeed
            // disposes this sub-lifetime in between, that overload finds it ended and subscribes
            // nothing, so the later call wins.
            Succeed(newSeries, subLifetimeCapture);
        }

        /// Succeed this ICurrentValue with a new series (after this one is disposed or has finished).
        [System.Runtime.CompilerServices.OverloadResolutionPriority(1)]
        public void Succeed(T constantValue)
        {
            if (_resolvedLifetime.HasEnded)
            {
                lock (_lock)
                {
                    _currentSub.Dispose();
                    _currentSub = Lifetime.AlreadyEnded;
                }

                return;
            }

            Lifetime subLifetimeCapture;
            lock (_lock)
            {
                _currentSub.Dispose();
                var subLifetime = _resolvedLifetime.SubLifetime();
                subLifetimeCapture = subLifetime;
                _currentSub = subLifetime;
            }

            // The constant is wrapped in a MutableCurrentValue bound to the new sub-lifetime, and
            // its BehaviorSubject replays the constant on subscription. Example: Succeed(3) while
            // Value is 1 makes Value 3 before the call returns.
            Succeed(new MutableCurrentValue<T>(constantValue, subLifetimeCapture), subLifetimeCapture);
        }

        public void Succeed(IObservable<T> observable)
        {
            if (_resolvedLifetime.HasEnded)
            {
                lock (_lock)
                {
                    _currentSub.Dispose();
                    _currentSub = Lifetime.AlreadyEnded;
                }

                return;
            }

            Lifetime subLifetimeCapture;
            lock (_lock)
            {
                _currentSub.Dispose();
                var subLifetime = _resolvedLifetime.SubLifetime();
                subLifetimeCapture = subLifetime;
                _currentSub = subLifetime;
            }

            // The observable is wrapped with the present Value as its starting value, so
            // subscribers first see that value again: with Value 5 and an observable emitting 7,
            // they receive 5, then 7.
            Succeed(observable.ToCurrentValue(Value, subLifetimeCapture), subLifetimeCapture);
        }

        public void AtEndSucceedWith(Lifetime atEndOfLifetime, T constantValue)
        {
            atEndOfLifetime.AtEnd(() => Succeed(constantValue));
        }

        public void AtEndSucceedWith(CompositeDisposable compositeDisposable, T constantValue)
        {
            compositeDisposable.Add(Disposable.Create(() => Succeed(constantValue)));
        }

        private void Succeed(ICurrentValue<T> newSeries, Lifetime subLifetime)
        {
            // Checked outside and again inside the lock: the first check skips the lock once a
            // lifetime has ended, and the second catches an end or a competing Succeed that
            // happened while waiting.
            if (_resolvedLifetime.HasEnded || subLifetime.HasEnded)
            {
                return;
            }

            lock (_lock)
            {
                if (_resolvedLifetime.HasEnded || subLifetime.HasEnded)
                {
                    return;
                }

                int generation = Increment(ref _generation);
                SubscribeWithinLockOrConstructor(newSeries, subLifetime, generation);
            }
        }

        public IDisposable Subscribe(IObserver<T> observer)
        {
            return _resolvedSource.Subscribe(observer);
        }

        public IAsyncEnumerator<T> GetAsyncEnumerator(CancellationToken cancellationToken = new CancellationToken())
        {
            return _resolvedSource.GetAsyncEnumerator(cancellationToken);
        }

        public T Value => _resolvedSource.Value;
        public DateTime LastChanged => _resolvedSource.LastChanged;

        public ICurrentValue<TProjected> ToCurrentValue<TProjected>(Func<T, TProjected> projection,
            Lifetime lifetime = null)
        {
            var resolvedLifetime = lifetime ?? _resolvedLifetime;
            return _resolvedSource.ToCurrentValue(projection, resolvedLifetime);
        }

        public void Dump(StringBuilder sb, ICustomDumpableContext context)
        {
            sb.Append("<SerialCurrentValue ");
            context.DumpObject(_resolvedSource.Value);
            sb.Append(">");
        }

        /// <summary>
        /// Fluent setters for the debug hooks on the wrapped instance. Probe builds a new Probes
        /// each time, but every Probes writes the same fields, so a later setting replaces an
        /// earlier one.
        /// </summary>
        internal class Probes
        {
            private readonly SerialCurrentValue<T> _v;

            public Probes(SerialCurrentValue<T> v)
            {
                this._v = v;
            }

            internal Probes OnItem(Action<(T Item, int Generation)> item)
            {
                _v._debugProbeOnItem = item;
                return this;
            }

            internal Probes OnBeforeSucceed(Action<(ICurrentValue<T> newCurrentValue, int Generation)> beforeSucceed)
            {
                _v._debugProbeBeforeSucceed = beforeSucceed;
                return this;
            }

            internal Probes OnSucceedSubscription(
                Action<(ICurrentValue<T> newCurrentValue, int Generation, long Subscriptions)> succeedSubscription)
            {
                _v._debugProbeOnSucceedSubscription = succeedSubscription;
                return this;
            }

            internal Probes OnSucceedDispose(
                Action<(ICurrentValue<T> newCurrentValue, int Generation, long Subscriptions)> succeedDispose)
            {
                _v._debugProbeOnSucceedDispose = succeedDispose;
                return this;
            }
        }

        private static class BehaviorSubjectReflector
        {
            static FieldInfo _fieldInfoObservers;
            static FieldInfo _fieldInfoImmutableListData;

            public static IReadOnlyList<IObserver<ValueAndChange<T>>> GetObservers(
                BehaviorSubject<ValueAndChange<T>> bs)
            {
                var fieldObservers = EnsureInitialized(ref _fieldInfoObservers,
                    () => typeof(BehaviorSubject<ValueAndChange<T>>).GetField("_observers",
                        BindingFlags.NonPublic | BindingFlags.Instance));
                
                var imList = fieldObservers.GetValue(bs);
                if (imList is null) return null;

                var typeOfImmutableList = imList.GetType();

                var fieldData = EnsureInitialized(ref _fieldInfoImmutableListData,
                    () => typeOfImmutableList.GetField("_data", BindingFlags.NonPublic | BindingFlags.Instance));
                return fieldData.GetValue(imList) is IObserver<ValueAndChange<T>>[] data ? data : null;
            }
        }
    }
}
