/*
 * Reads, replaces from a source, or resets one named byte array property.
 */
namespace Obvilin.Service.Shared.BlipData
{
	public interface ILensPropBytes<TContainingGroup>
	{
		TContainingGroup Group { get; }
		string PropName { get; }
		byte[] GetCurrentValue();
		void SetCurrentValue(ILensModificationBytesSource source);
		void ResetValue();
	}
}
