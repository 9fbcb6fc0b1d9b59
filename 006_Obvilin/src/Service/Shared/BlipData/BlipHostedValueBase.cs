/*
 * Defines what hosted values share: a versioned snapshot read, a whole-value Update, and a stream
 * of version numbers.
 */
using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;

namespace Obvilin.Service.Shared.BlipData
{
    public abstract class BlipHostedValueBase<TValue> : IPopulatableValue<TValue>
    {
        public abstract BlipVersionedValue<TValue> GetVersionedValue();

        public abstract void Update( TValue newValue );
        public abstract IObservable<int> VersionChanges { get; }
    }
}
