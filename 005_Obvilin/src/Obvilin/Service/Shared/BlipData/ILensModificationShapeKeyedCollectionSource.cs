/*
 * Supplies either a whole immutable key-to-shape dictionary or an ordered list of keyed changes
 * for incremental updates.
 */
using System.Collections.Generic;
using System.Collections.Immutable;

namespace Obvilin.Service.Shared.BlipData
{
  public interface ILensModificationShapeKeyedCollectionSource<TShape, TKey>
  {
    ImmutableDictionary<TKey, TShape> GetValue();
    IReadOnlyList<BlipKeyChange<TKey, TShape>> GetIncrementalChanges();
  }
}
