/*
 * Exposes a read-only, indexed list of metrics.
 */
using System.Collections.Generic;

namespace Obvilin.Service.Shared
{
	public interface IMetricCollection
	{
		IReadOnlyList<IMetric> Metrics { get; }
	}
}
