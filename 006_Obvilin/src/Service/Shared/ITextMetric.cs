/*
 * A metric whose current value is a string.
 */
namespace Obvilin.Service.Shared
{
	public interface ITextMetric : IMetric
	{
		ICurrentValue<string> CurrentValue { get; }
	}
}
