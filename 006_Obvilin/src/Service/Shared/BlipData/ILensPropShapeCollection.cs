/*
 * Reads, replaces from a source, or resets one named property holding an immutable list of shapes.
 */
using System.Collections.Immutable;

namespace Obvilin.Service.Shared.BlipData
{
	public interface ILensPropShapeCollection<TContainingGroup, TShape>
	{
		TContainingGroup Group { get; }
		string PropName { get; }
		ImmutableList<TShape> GetCurrentValue();
		void SetCurrentValue(ILensModificationShapeCollectionSource<TShape> source);
		void ResetValue();
	}
}
