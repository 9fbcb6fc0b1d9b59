/*
 * Reads, replaces from a source, or resets one named string property.
 */
namespace Obvilin.Service.Shared.BlipData
{
	public interface ILensPropString<TContainingGroup>
	{
		TContainingGroup Group { get; }
		string PropName { get; }
		string GetCurrentValue();
		void SetCurrentValue(ILensModificationStringSource source);
		void ResetValue();
	}
}
