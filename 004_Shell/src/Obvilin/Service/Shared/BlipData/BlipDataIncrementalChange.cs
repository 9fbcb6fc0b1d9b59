/*
 * Defines the MessagePack union of change records that an incremental update carries: setting one
 * property under a group path, applying positional collection changes to a named property, or
 * applying keyed collection changes to a named property. The empty abstract base exists only so
 * the serializer can choose the concrete class from the union tag (0, 1 or 2) written before each
 * payload. Each subclass is immutable and set only through its constructor.
 */
namespace Obvilin.Service.Shared.BlipData
{
  using MessagePack;
  using System.Collections.Generic;

  [MessagePackObject]
  [Union(0, typeof(BlipDataIncrementalChangeSetProp))]
  [Union(1, typeof(BlipDataIncrementalChangeCollectionChangesItemProp))]
  [Union(2, typeof(BlipDataIncrementalChangeKeyedCollectionChangesItemProp))]
  public abstract class BlipDataIncrementalChange
  {
  }

  [MessagePackObject]
  public class BlipDataIncrementalChangeSetProp : BlipDataIncrementalChange
  {
    public BlipDataIncrementalChangeSetProp(string groupPath, BlipDataPropModel propValue)
    {
      this.GroupPath = groupPath;
      this.PropValue = propValue;
    }

    /// <summary>
    /// Key indices fix each member's position in the serialized array, so renumbering them stops
    /// existing data from reading back correctly.
    /// </summary>
    [Key(0)]
    public string GroupPath { get; }

    [Key(1)]
    public BlipDataPropModel PropValue { get; }
  }

  [MessagePackObject]
  public class BlipDataIncrementalChangeCollectionChangesItemProp : BlipDataIncrementalChange
  {
    public BlipDataIncrementalChangeCollectionChangesItemProp(string groupPath, string propertyName, IReadOnlyList<BlipDataIncrementalCollectionChange> changes)
    {
      this.GroupPath = groupPath;
      this.PropertyName = propertyName;
      this.Changes = changes;
    }

    [Key(0)]
    public string GroupPath { get; }

    [Key(1)]
    public string PropertyName { get; }

    [Key(2)]
    public IReadOnlyList<BlipDataIncrementalCollectionChange> Changes { get; }
  }

  [MessagePackObject]
  public class BlipDataIncrementalChangeKeyedCollectionChangesItemProp : BlipDataIncrementalChange
  {
    public BlipDataIncrementalChangeKeyedCollectionChangesItemProp(string groupPath, string propertyName, IReadOnlyList<BlipDataIncrementalKeyedCollectionChange> changes)
    {
      this.GroupPath = groupPath;
      this.PropertyName = propertyName;
      this.Changes = changes;
    }

    [Key(0)]
    public string GroupPath { get; }

    [Key(1)]
    public string PropertyName { get; }

    [Key(2)]
    public IReadOnlyList<BlipDataIncrementalKeyedCollectionChange> Changes { get; }
  }
}
