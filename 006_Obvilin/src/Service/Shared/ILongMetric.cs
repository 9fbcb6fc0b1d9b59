/*
 * A metric whose current value is a long.
 */
namespace Obvilin.Service.Shared
{
	public interface ILongMetric : IMetric
	{
		ICurrentValue<long> CurrentValue { get; }
	}
}
