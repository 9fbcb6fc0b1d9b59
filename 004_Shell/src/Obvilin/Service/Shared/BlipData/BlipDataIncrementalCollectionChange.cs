/*
 * Defines the MessagePack union of positional edits to an ordered collection: add, replace,
 * remove, move and clear, tagged 0 to 4. A change list holds these to describe how a collection
 * property changes step by step, using indices rather than keys. The base class has no members,
 * and each subclass is immutable, with its fields fixed by Key indices.
 */
namespace Obvilin.Service.Shared.BlipData
{
  using MessagePack;
  using System.Collections.Generic;

  [MessagePackObject]
  [Union(0, typeof(BlipDataIncrementalCollectionChangeAdd))]
  [Union(1, typeof(BlipDataIncrementalCollectionChangeReplace))]
  [Union(2, typeof(BlipDataIncrementalCollectionChangeRemove))]
  [Union(3, typeof(BlipDataIncrementalCollectionChangeMoved))]
  [Union(4, typeof(BlipDataIncrementalCollectionChangeClear))]
  public abstract class BlipDataIncrementalCollectionChange
  {
  }

  [MessagePackObject]
  public class BlipDataIncrementalCollectionChangeAdd : BlipDataIncrementalCollectionChange
  {
    /// <summary>
    /// Value is a list, so one Add can insert several values starting at Index, for example three
    /// values at index 2.
    /// </summary>
    public BlipDataIncrementalCollectionChangeAdd(int index, IReadOnlyList<BlipDataPropValueModel> value)
    {
      this.Index = index;
      this.Value = value;
    }

    [Key(0)]
    public int Index { get; }

    [Key(1)]
    public IReadOnlyList<BlipDataPropValueModel> Value { get; }
  }

  [MessagePackObject]
  public class BlipDataIncrementalCollectionChangeReplace : BlipDataIncrementalCollectionChange
  {
    /// <summary>
    /// Replace carries exactly one value for the single slot at Index.
    /// </summary>
    public BlipDataIncrementalCollectionChangeReplace(int index, BlipDataPropValueModel value)
    {
      this.Index = index;
      this.Value = value;
    }

    [Key(0)]
    public int Index { get; }

    [Key(1)]
    public BlipDataPropValueModel Value { get; }
  }

  [MessagePackObject]
  public class BlipDataIncrementalCollectionChangeRemove : BlipDataIncrementalCollectionChange
  {
    /// <summary>
    /// Remove describes a run of Count items beginning at Index, so index 1 with count 2 covers the
    /// items at positions 1 and 2.
    /// </summary>
    public BlipDataIncrementalCollectionChangeRemove(int index, int count)
    {
      this.Index = index;
      this.Count = count;
    }

    [Key(0)]
    public int Index { get; }

    [Key(1)]
    public int Count { get; }
  }

  [MessagePackObject]
  public class BlipDataIncrementalCollectionChangeMoved : BlipDataIncrementalCollectionChange
  {
    /// <summary>
    /// Move carries only the two positions and no value, because the item itself does not change.
    /// </summary>
    public BlipDataIncrementalCollectionChangeMoved(int previousIndex, int newIndex)
    {
      this.PreviousIndex = previousIndex;
      this.NewIndex = newIndex;
    }

    [Key(0)]
    public int PreviousIndex { get; }

    [Key(1)]
    public int NewIndex { get; }
  }

  [MessagePackObject]
  public class BlipDataIncrementalCollectionChangeClear : BlipDataIncrementalCollectionChange
  {
    /// <summary>
    /// Clear needs no position or count; the single bool is its entire serialized payload.
    /// </summary>
    public BlipDataIncrementalCollectionChangeClear(bool dummy)
    {
      this.Dummy = dummy;
    }

    [Key(0)]
    public bool Dummy { get; }
  }
}
