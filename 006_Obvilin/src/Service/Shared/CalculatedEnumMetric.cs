/*
 * Keeps an enum metric in step with an observable, starting at initialValue, and on request turns
 * the current member into an EnumMetricValue made of its name and number.
 */
using System;

namespace Obvilin.Service.Shared
{
    public class CalculatedEnumMetric<TEnum> : TrackedMetric, IEnumMetric<TEnum> where TEnum : Enum
    {
        private MutableMetricValue<TEnum> _mutableMetricValue;
        public override IMetricKey MetricKey { get; }

        public EnumMetricValue ToMetricValue()
        {
            var value = CurrentValue.Value;
            // Example: a member named Idle with underlying value 2 gives ("Idle", 2); an
            // underlying value outside the int range makes ToInt32 throw.
            return new EnumMetricValue(value.ToString(), ((IConvertible)value).ToInt32(null));
        }

        internal CalculatedEnumMetric(DiscreteMetricKey metricKey, TEnum initialValue, IObservable<TEnum> calculatedValue)
        {
            MetricKey = metricKey;
            _mutableMetricValue = new MutableMetricValue<TEnum>(initialValue);
            calculatedValue.Subscribe(v =>
            {
                _mutableMetricValue.Update(v);
            });
        }

        public ICurrentValue<TEnum> CurrentValue => _mutableMetricValue;
    }
}
