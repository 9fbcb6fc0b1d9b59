/*
 * Metric interfaces that expose a bool or enum current value, or convert to an EnumMetricValue.
 */
using System;
using System.Xml.Serialization;

namespace Obvilin.Service.Shared
{
	public interface IBooleanMetric : IMetric
	{
		ICurrentValue<bool> CurrentValue { get; }
	}

	public interface IEnumMetric<TEnum> : IMetric where TEnum : Enum
	{
		ICurrentValue<TEnum> CurrentValue { get; }
	}
	public interface IEnumMetricGenericValue : IMetric
	{
		EnumMetricValue ToMetricValue();
	}
}
