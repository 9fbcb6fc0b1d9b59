/*
 * Identifies a metric by name, along with its mode and sensitivity.
 */
namespace Obvilin.Service.Shared
{
	public interface IMetricKey
	{
		string MetricName { get; }
		
		MetricMode MetricMode { get; }
		
		MetricSensitivity MetricSensitivity { get; }
	}
}
