/*
 * ValueAndChange pairs a value with its change time and a Guid made fresh for each instance, so
 * two updates with equal value and time still differ. DynamicMetricValue works its value out on
 * demand, calling the calculator on every Snapshot without caching.
 */
using System;

namespace Obvilin.Service.Shared
{
    readonly struct ValueAndChange<T>
    {
        public ValueAndChange(T value, DateTime changed)
        {
            Value = value;
            Changed = changed;
            UniqueID = Guid.NewGuid();
        }

        public Guid UniqueID { get; }

        public T Value { get; }

        public DateTime Changed { get; }
    }

    public class DynamicMetricValue<T> : TrackedMetric, ISnapshotMetricValue<T>
    {
        readonly Func<T> _valueCalculator;

        public DynamicMetricValue(IMetricKey metricKey, Func<T> valueCalculator)
        {
            _valueCalculator = valueCalculator;
            MetricKey = metricKey;
        }

        public T Snapshot()
        {
            return _valueCalculator.Invoke();
        }

        public override IMetricKey MetricKey { get; }
    }
}
