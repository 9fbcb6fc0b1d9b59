/*
 * Supplies a new nullable bool for a bool property lens.
 */
namespace Obvilin.Service.Shared.BlipData
{
	public interface ILensModificationBoolSource
	{
		bool? GetValue();
	}
}
