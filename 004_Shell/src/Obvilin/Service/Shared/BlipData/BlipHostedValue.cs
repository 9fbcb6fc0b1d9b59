using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;

namespace Obvilin.Service.Shared.BlipData
{
    /// <summary>
    /// Shared shape of a hosted value: a versioned snapshot, a replace-the-value update, and a
    /// version-change stream.
    /// </summary>
    public abstract class BlipHostedValueBase<TValue> : IVersionedValueSource<TValue>
    {
        public abstract BlipVersionedValue<TValue> GetVersionedValue();

        public abstract void Update(TValue newValue);

        /// <summary>
        /// Obsolete.  Prefer to use <see cref="GetVersionedValue"/>, because then you have a version number correlated with the value.
        /// </summary>
        public abstract IObservable<int> VersionChanges { get; }
    }

    public static class BlipHostedValueExtensions
    {
    }

    /// <summary>
    /// A scalar value with no delta or per-key tracking.  For every change to the 
    /// scalar value, the version number will also increment.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class BlipHostedValue<T> : BlipHostedValueBase<T>, IVersionedValueSource<T>
    {
        private BlipVersionedValue<T> _currentValue;

        private Subject<int> _versionSubject = new Subject<int>();

        private readonly object _lock = new object();

        public BlipHostedValue(T item)
        {
            // A new value starts at version 0 with no notification.
            _currentValue = new BlipVersionedValue<T>(0, item);
        }


        public override void Update(T item)
        {
            int newVersion = -1;
            lock (_lock)
            {
                var (version, currentValue) = _currentValue;
                // An update equal to the current value, or null to null, is dropped with no
                // version bump and no notification. Equals decides equality, so types without
                // value equality always bump.
                if (currentValue == null && item == null || (currentValue != null && item != null && currentValue.Equals(item))) return;

                // The version grows only by one per real change, for example 0 to 1 on the first
                // differing update.
                newVersion = version + 1;
                _currentValue = (newVersion, item);
            }

            // Raised after leaving the lock so subscribers do not run while it is held.
            _versionSubject.OnNext(newVersion);
        }

        public override IObservable<int> VersionChanges => _versionSubject.AsObservable();

        public T Value => _currentValue.Value;

        public override BlipVersionedValue<T> GetVersionedValue()
        {
            return Volatile.Read(ref _currentValue);
        }

        public (int, T)? CheckIfNewer(int version)
        {
            lock (_lock)
            {
                var (latest, value) = _currentValue;
                // Returns a value only when strictly newer, so passing the current version yields
                // null.
                if (latest > version)
                {
                    return (latest, value);
                }
            }

            return null;
        }
    }
}
