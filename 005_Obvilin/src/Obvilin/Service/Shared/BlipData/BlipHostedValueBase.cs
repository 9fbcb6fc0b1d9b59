/*
 * Common contract for hosted values: a version-tagged snapshot, a way to replace it, and
 * version-change notifications.
 */
using System;

namespace Obvilin.Service.Shared.BlipData
{
    public abstract class BlipHostedValueBase<TValue> : IHostedValue<TValue>
    {
        public abstract BlipVersionedValue<TValue> GetVersionedValue();
        public abstract void Update(TValue newValue);
        public abstract IObservable<int> VersionChanges { get; }
    }
}
