/*
 * Reads, replaces from a source, or resets one named shape-valued property.
 */
namespace Obvilin.Service.Shared.BlipData
{
	public interface ILensPropShape<TContainingGroup, TShape>
	{
		TContainingGroup Group { get; }
		string PropName { get; }
		TShape GetCurrentValue();
		void SetCurrentValue(ILensModificationShapeSource<TShape> source);
		void ResetValue();
	}
}
