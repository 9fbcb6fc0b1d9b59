/*
 * Holds an enum metric under a discrete key that callers set through UpdateMetric. ToMetricValue
 * reads the latest member and reports its name together with its integer value, so a member with
 * value 4 yields its name and 4.
 */
using System;

namespace Obvilin.Service.Shared
{
    public class EnumMetric<TEnum> : TrackedMetric, IEnumMetric<TEnum> where TEnum : Enum
    {
        readonly MutableMetricValue<TEnum> _mutableMetricValue;

        internal EnumMetric(DiscreteMetricKey metricKey, TEnum value)
        {
            MetricKey = metricKey;
            _mutableMetricValue = new MutableMetricValue<TEnum>(value);
        }

        public void UpdateMetric(TEnum value)
        {
            _mutableMetricValue.Update(value);
        }

        public override IMetricKey MetricKey { get; }

        public ICurrentValue<TEnum> CurrentValue => _mutableMetricValue;
        public EnumMetricValue ToMetricValue()
        {
            var value = CurrentValue.Value;
            return new EnumMetricValue(value.ToString(), ((IConvertible)value).ToInt32(null));
        }
    }
}
