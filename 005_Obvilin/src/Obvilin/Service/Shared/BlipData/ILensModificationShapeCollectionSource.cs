/*
 * Supplies an immutable list of shapes for ILensPropShapeCollection.SetCurrentValue.
 */
using System.Collections.Immutable;

namespace Obvilin.Service.Shared.BlipData
{
  public interface ILensModificationShapeCollectionSource<TShape>
  {
    ImmutableList<TShape> GetValue();
  }
}
