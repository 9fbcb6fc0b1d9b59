/*
 * Reads, replaces or resets a named dictionary of shapes keyed by TKey. Callers can check
 * SupportIncrementalUpdates before calling UpdateIncrementallyUpdatableValue, which takes the same
 * source type that also offers key changes.
 */
using System.Collections.Immutable;

namespace Obvilin.Service.Shared.BlipData
{
	public interface ILensPropShapeKeyedCollection<TContainingGroup, TShape, TKey>
	{
		TContainingGroup Group { get; }
		string PropName { get; }
		ImmutableDictionary<TKey, TShape> GetCurrentValue();
		void SetCurrentValue(ILensModificationShapeKeyedCollectionSource<TShape, TKey> source);
		bool SupportIncrementalUpdates { get; }
		void UpdateIncrementallyUpdatableValue(ILensModificationShapeKeyedCollectionSource<TShape, TKey> source);
		void ResetValue();
	}
}
