/*
 * Reads, replaces from a source, or resets one named nullable long property.
 */
namespace Obvilin.Service.Shared.BlipData
{
	public interface ILensPropLong<TContainingGroup>
	{
		TContainingGroup Group { get; }
		string PropName { get; }
		long? GetCurrentValue();
		void SetCurrentValue(ILensModificationLongSource source);
		void ResetValue();
	}
}
