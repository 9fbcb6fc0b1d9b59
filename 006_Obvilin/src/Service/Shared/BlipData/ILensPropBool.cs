/*
 * Reads, replaces from a source, or resets one named nullable bool property.
 */
namespace Obvilin.Service.Shared.BlipData
{
	public interface ILensPropBool<TContainingGroup>
	{
		TContainingGroup Group { get; }
		string PropName { get; }
		bool? GetCurrentValue();
		void SetCurrentValue(ILensModificationBoolSource source);
		void ResetValue();
	}
}
