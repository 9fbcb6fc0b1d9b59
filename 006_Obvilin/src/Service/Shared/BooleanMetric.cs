/*
 * Holds a boolean metric under a discrete key: UpdateMetric pushes each value into a
 * MutableMetricValue, and CurrentValue exposes that same object so callers can read the latest
 * value or subscribe to changes.
 */
namespace Obvilin.Service.Shared
{
    public class BooleanMetric : TrackedMetric, IBooleanMetric
    {
        readonly MutableMetricValue<bool> _mutableMetricValue;

        internal BooleanMetric(DiscreteMetricKey metricKey, bool value)
        {
            MetricKey = metricKey;
            _mutableMetricValue = new MutableMetricValue<bool>(value);
        }

        public void UpdateMetric(bool value)
        {
            _mutableMetricValue.Update(value);
        }

        public override IMetricKey MetricKey { get; }

        public ICurrentValue<bool> CurrentValue => _mutableMetricValue;
    }
}
