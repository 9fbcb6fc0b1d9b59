/*
 * Defines the MessagePack union of edits to a collection addressed by key rather than by position.
 * Set supplies whole objects by key, and Remove names keys, with tags 0 and 1 selecting the class
 * during deserialization.
 */
namespace Obvilin.Service.Shared.BlipData
{
  using MessagePack;
  using System.Collections.Generic;

  [Union(0, typeof(BlipDataIncrementalKeyedCollectionChangeSet))]
  [Union(1, typeof(BlipDataIncrementalKeyedCollectionChangeRemove))]
  [MessagePackObject]
  public abstract class BlipDataIncrementalKeyedCollectionChange
  {
  }

  [MessagePackObject]
  public class BlipDataIncrementalKeyedCollectionChangeSet : BlipDataIncrementalKeyedCollectionChange
  {
    /// <summary>
    /// Each dictionary entry pairs a key value with the full property list of one object.
    /// RemoveAllOthers is serialized alongside the entries as key 1.
    /// </summary>
    public BlipDataIncrementalKeyedCollectionChangeSet(IReadOnlyDictionary<BlipDataPropValueModel, IReadOnlyList<BlipDataPropModel>> objects, bool removeAllOthers)
    {
      this.Objects = objects;
      this.RemoveAllOthers = removeAllOthers;
    }

    [Key(0)]
    public IReadOnlyDictionary<BlipDataPropValueModel, IReadOnlyList<BlipDataPropModel>> Objects { get; }

    [Key(1)]
    public bool RemoveAllOthers { get; }
  }

  [MessagePackObject]
  public class BlipDataIncrementalKeyedCollectionChangeRemove : BlipDataIncrementalKeyedCollectionChange
  {
    /// <summary>
    /// Keys are typed values, the same kind of value used as dictionary keys in Set.
    /// </summary>
    public BlipDataIncrementalKeyedCollectionChangeRemove(IReadOnlyList<BlipDataPropValueModel> keys)
    {
      this.Keys = keys;
    }

    [Key(0)]
    public IReadOnlyList<BlipDataPropValueModel> Keys { get; }
  }
}
