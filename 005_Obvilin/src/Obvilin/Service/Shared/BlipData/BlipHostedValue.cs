/*
 * Holds one value with a version counter that starts at 0 and advances only when Update receives a
 * value that differs from the current one. Each advance is pushed as a version number through
 * VersionChanges after the lock is released. Readers can then call GetVersionedValue, or
 * CheckIfNewer with the version they hold. No history is kept: a reader that falls behind simply
 * receives the latest value.
 */
using System;
using System.Threading;
using System.Reactive.Linq;
using System.Reactive.Subjects;

namespace Obvilin.Service.Shared.BlipData
{
    public static class BlipHostedValueExtensions
    {
        public static IObservable<TProjected> SelectValue<TSource, TProjected>(this BlipHostedValue<TSource> hostedValue, Func<TSource, TProjected> selector)
        {
            // The version number is ignored; the selector reads Value when the notification
            // arrives, which may already reflect a later update.
            return hostedValue.VersionChanges.Select(_ => selector(hostedValue.Value));
        }
    }

    public class BlipHostedValue<T> : BlipHostedValueBase<T>, IHostedValue<T>
    {
        BlipVersionedValue<T> _currentValue;

        Subject<int> _versionSubject = new Subject<int>();

        private readonly object _lock = new object();

        public BlipHostedValue(T item)
        {
            _currentValue = new BlipVersionedValue<T>(0, item);
        }

        public override void Update(T item)
        {
            var newVersion = -1;
            lock (_lock)
            {
                var (oldVersion, oldItem) = _currentValue;
                // Two nulls, or values equal by Equals, count as no change, so no version is used
                // and nothing is published. For example, 5 then Update(5) stays at version 0,
                // while Update(6) moves it to 1.
                if ((oldItem == null && item == null) ||
                    (oldItem != null && item != null && oldItem.Equals(item)))
                    return;
                newVersion = Interlocked.Increment(ref oldVersion);
                _currentValue = (newVersion, item);
            }
            _versionSubject.OnNext(newVersion);
        }

        public override IObservable<int> VersionChanges => _versionSubject.AsObservable();

        public T Value => _currentValue.Value;

        public override BlipVersionedValue<T> GetVersionedValue()
        {
            return Volatile.Read(ref _currentValue);
        }

        public (int version, T value)? CheckIfNewer(int version)
        {
            lock (_lock)
            {
                var (currentVersion, currentItem) = _currentValue;
                // Returns the current pair only when it is strictly newer than the caller's
                // version; otherwise it returns null.
                if (currentVersion > version)
                    return (currentVersion, currentItem);
            }
            return null;
        }
    }
}
