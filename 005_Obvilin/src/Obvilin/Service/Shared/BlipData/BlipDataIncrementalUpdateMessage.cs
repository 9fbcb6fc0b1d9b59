/*
 * Defines the MessagePack wire shape of an incremental update. A BlipDataIncrementalUpdateMessage
 * holds an ordered list of changes, and each change does one of three things: it sets a property
 * at a group path, applies index-based edits to a named collection property, or applies key-based
 * edits to a named keyed collection property. Every polymorphic level is an abstract base with
 * Union attributes, so the serializer writes an integer tag before each object and uses it to
 * rebuild the right subclass. All types are immutable, and values arrive only through constructors
 * whose parameters match the keyed properties.
 */
using System.Collections.Generic;
using MessagePack;
using static System.FormattableString;

namespace Obvilin.Service.Shared.BlipData;

/// <summary>
/// The union tags are written to the wire, so renumbering or reusing one makes existing serialized
/// messages decode as the wrong subclass.
/// </summary>
[Union(0, typeof(BlipDataSnapshotMessage))]
[Union(1, typeof(BlipDataIncrementalUpdateMessage))]
[MessagePackObject]
public abstract class BlipDataMessage
{
    protected BlipDataMessage()
    {
    }
}

[MessagePackObject]
public class BlipDataIncrementalUpdateMessage : BlipDataMessage
{
    public BlipDataIncrementalUpdateMessage(IReadOnlyList<BlipDataIncrementalChange> changes)
    {
        Changes = changes;
    }

    /// <summary>
    /// Key numbers fix the array position of each member in the serialized form, so they must stay
    /// the same on both ends.
    /// </summary>
    [Key(0)]
    public IReadOnlyList<BlipDataIncrementalChange> Changes { get; }
}


/// <summary>
/// Each change names its target by GroupPath, and the two collection variants also carry the
/// PropertyName inside that group.
/// </summary>
[Union(0, typeof(BlipDataIncrementalChangeSetProp))]
[Union(1, typeof(BlipDataIncrementalChangeCollectionChangesItemProp))]
[Union(2, typeof(BlipDataIncrementalChangeKeyedCollectionChangesItemProp))]
[MessagePackObject]
public abstract class BlipDataIncrementalChange
{
    protected BlipDataIncrementalChange()
    {
    }
}

[MessagePackObject]
public class BlipDataIncrementalChangeSetProp : BlipDataIncrementalChange
{
    /// <summary>
    /// PropValue carries both the property key and its value, so this change needs no separate
    /// property name.
    /// </summary>
    public BlipDataIncrementalChangeSetProp(string groupPath, BlipDataPropModel propValue)
    {
        GroupPath = groupPath;
        PropValue = propValue;
    }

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
        GroupPath = groupPath;
        PropertyName = propertyName;
        Changes = changes;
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
        GroupPath = groupPath;
        PropertyName = propertyName;
        Changes = changes;
    }

    [Key(0)]
    public string GroupPath { get; }

    [Key(1)]
    public string PropertyName { get; }

    [Key(2)]
    public IReadOnlyList<BlipDataIncrementalKeyedCollectionChange> Changes { get; }
}


/// <summary>
/// Tags follow the attribute numbers, not declaration order: Remove is 2 and Moved is 3 even though
/// Moved is declared first.
/// </summary>
[Union(0, typeof(BlipDataIncrementalCollectionChangeAdd))]
[Union(1, typeof(BlipDataIncrementalCollectionChangeReplace))]
[Union(2, typeof(BlipDataIncrementalCollectionChangeRemove))]
[Union(3, typeof(BlipDataIncrementalCollectionChangeMoved))]
[Union(4, typeof(BlipDataIncrementalCollectionChangeClear))]
[MessagePackObject]
public abstract class BlipDataIncrementalCollectionChange
{
    protected BlipDataIncrementalCollectionChange()
    {
    }
}

[MessagePackObject]
public class BlipDataIncrementalCollectionChangeAdd : BlipDataIncrementalCollectionChange
{
    /// <summary>
    /// Add carries a list of values with one Index, unlike Replace, which carries a single value.
    /// </summary>
    public BlipDataIncrementalCollectionChangeAdd(int index, IReadOnlyList<BlipDataPropValueModel> value)
    {
        Index = index;
        Value = value;
    }

    [Key(0)]
    public int Index { get; }

    [Key(1)]
    public IReadOnlyList<BlipDataPropValueModel> Value { get; }
}

[MessagePackObject]
public class BlipDataIncrementalCollectionChangeReplace : BlipDataIncrementalCollectionChange
{
    public BlipDataIncrementalCollectionChangeReplace(int index, BlipDataPropValueModel value)
    {
        Index = index;
        Value = value;
    }

    [Key(0)]
    public int Index { get; }

    [Key(1)]
    public BlipDataPropValueModel Value { get; }
}

[MessagePackObject]
public class BlipDataIncrementalCollectionChangeMoved : BlipDataIncrementalCollectionChange
{
    public BlipDataIncrementalCollectionChangeMoved(int previousIndex, int newIndex)
    {
        PreviousIndex = previousIndex;
        NewIndex = newIndex;
    }

    [Key(0)]
    public int PreviousIndex { get; }

    [Key(1)]
    public int NewIndex { get; }
}

[MessagePackObject]
public class BlipDataIncrementalCollectionChangeRemove : BlipDataIncrementalCollectionChange
{
    /// <summary>
    /// Remove describes a run by its start Index and Count rather than listing the values.
    /// </summary>
    public BlipDataIncrementalCollectionChangeRemove(int index, int count)
    {
        Index = index;
        Count = count;
    }

    [Key(0)]
    public int Index { get; }

    [Key(1)]
    public int Count { get; }
}

[MessagePackObject]
public class BlipDataIncrementalCollectionChangeClear : BlipDataIncrementalCollectionChange
{
    public BlipDataIncrementalCollectionChangeClear(bool dummy)
    {
        Dummy = dummy;
    }

    [Key(0)]
    public bool Dummy { get; }
}

[Union(0, typeof(BlipDataIncrementalKeyedCollectionChangeSet))]
[Union(1, typeof(BlipDataIncrementalKeyedCollectionChangeRemove))]
[MessagePackObject]
public abstract class BlipDataIncrementalKeyedCollectionChange
{
    protected BlipDataIncrementalKeyedCollectionChange()
    {
    }
}

[MessagePackObject]
public class BlipDataIncrementalKeyedCollectionChangeSet : BlipDataIncrementalKeyedCollectionChange
{
    /// <summary>
    /// Entries are keyed by a value model, the same key form used by
    /// BlipDataPropValueShapeKeyedCollectionModel.Objects, and each maps to that object's property
    /// list; RemoveAllOthers is sent alongside as a flag.
    /// </summary>
    public BlipDataIncrementalKeyedCollectionChangeSet(IReadOnlyDictionary<BlipDataPropValueModel, IReadOnlyList<BlipDataPropModel>> objects, bool removeAllOthers)
    {
        Objects = objects;
        RemoveAllOthers = removeAllOthers;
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
    /// Removal names entries by their key models alone.
    /// </summary>
    public BlipDataIncrementalKeyedCollectionChangeRemove(IReadOnlyList<BlipDataPropValueModel> keys)
    {
        Keys = keys;
    }

    [Key(0)]
    public IReadOnlyList<BlipDataPropValueModel> Keys { get; }
}
