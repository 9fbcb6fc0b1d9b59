namespace Obvilin.Service.Shared
{
	/// <summary>
	/// Base of the metrics that carry their own key.
	/// </summary>
	public abstract class TrackedMetric : IMetric
	{
		public abstract IMetricKey MetricKey { get; }
	}
}
