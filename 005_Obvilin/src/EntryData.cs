using MessagePack;

/// <summary>
/// A stored entry's data as a MessagePack union; the tag names the concrete form.
/// </summary>
[MessagePackObject]
[Union(0, typeof(BytePair))]
public abstract class EntryData
{
}
