/*
 * Whether a metric's values are discrete or accumulated.
 */
namespace Obvilin.Service.Shared
{
	public enum MetricMode
	{
		Discrete,
		Accumulated,
	}
}
