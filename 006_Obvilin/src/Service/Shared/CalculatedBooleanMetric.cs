/*
 * Keeps a boolean metric in step with an observable: the metric starts at initialValue, each
 * emitted value replaces it, and CurrentValue lets callers read the result or subscribe to it.
 */
using System;

namespace Obvilin.Service.Shared
{
    public class CalculatedBooleanMetric : TrackedMetric, IBooleanMetric
    {
        private MutableMetricValue<bool> _mutableMetricValue;

        public override IMetricKey MetricKey { get; }

        public CalculatedBooleanMetric(IMetricKey metricKey, bool initialValue, IObservable<bool> calculatedValue)
        {
            MetricKey = metricKey;
            _mutableMetricValue = new MutableMetricValue<bool>(initialValue);
            calculatedValue.Subscribe(v =>
            {
                _mutableMetricValue.Update(v);
            });
        }

        public ICurrentValue<bool> CurrentValue => _mutableMetricValue;
    }
}
