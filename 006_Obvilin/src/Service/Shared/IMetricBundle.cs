/*
 * A set of metrics with an Initialize step and enumeration.
 */
using System.Collections.Generic;

namespace Obvilin.Service.Shared
{
	public interface IMetricBundle
	{
		void Initialize();
		IEnumerable<IMetric> EnumerateMetrics();
	}
}
