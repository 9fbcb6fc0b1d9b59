/*
 * Identifies a metric by name, sensitivity and mode. The two sealed subclasses each fix the mode,
 * Discrete or Accumulated, so callers pass only name and sensitivity; the internal constructors
 * keep code outside this assembly from building keys directly.
 */
namespace Obvilin.Service.Shared
{
    sealed class DiscreteMetricKey : MetricKey
    {
        public DiscreteMetricKey(string metricName, MetricSensitivity metricSensitivity) 
            : base(metricName, metricSensitivity, MetricMode.Discrete)
        {
        }
    }

    sealed class AccumulatedMetricKey : MetricKey
    {
        public AccumulatedMetricKey(string metricName, MetricSensitivity metricSensitivity)
            : base(metricName, metricSensitivity, MetricMode.Accumulated)
        {
        }
    }

    public class MetricKey : IMetricKey
    {
        internal MetricKey(string metricName, MetricSensitivity metricSensitivity, MetricMode metricMode)
        {
            MetricName = metricName;
            MetricSensitivity = metricSensitivity;
            MetricMode = metricMode;
        }

        public string MetricName { get; }
        public MetricSensitivity MetricSensitivity { get; }
        public MetricMode MetricMode { get; }
    }
}
