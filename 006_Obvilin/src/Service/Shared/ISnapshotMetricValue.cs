/*
 * A metric whose Snapshot call returns a value of type T.
 */
namespace Obvilin.Service.Shared
{
	public interface ISnapshotMetricValue<T> : IMetric
	{
		T Snapshot();
	}
}
