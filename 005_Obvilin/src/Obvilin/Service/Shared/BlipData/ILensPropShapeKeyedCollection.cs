/*
 * View of a keyed collection property of shapes. Besides replacing the whole dictionary from a
 * source or resetting it, a lens may apply a source's incremental key changes, and
 * SupportIncrementalUpdates reports whether it supports that.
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
