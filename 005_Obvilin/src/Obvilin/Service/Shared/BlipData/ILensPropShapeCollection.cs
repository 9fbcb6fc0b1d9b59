/*
 * Typed view of a property holding an immutable list of shapes: read the list, replace it from a
 * source, or reset it.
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
