/*
 * Base metric type, identified by its IMetricKey.
 */
namespace Obvilin.Service.Shared
{
	public interface IMetric
	{
		IMetricKey MetricKey { get; }
	}
}
