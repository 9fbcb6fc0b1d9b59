/*
 * Supplies a new nullable long for a long property lens.
 */
namespace Obvilin.Service.Shared.BlipData
{
	public interface ILensModificationLongSource
	{
		long? GetValue();
	}
}
