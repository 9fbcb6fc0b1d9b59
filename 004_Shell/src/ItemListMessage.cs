using MessagePack;

/// <summary>
/// Key 0 is the serialized position of Items; keep it stable.
/// </summary>
[MessagePackObject]
public sealed class ItemListMessage
{
    public ItemListMessage(ChangeSnapshot<GroupItem> items)
    {
        this.Items = items;
    }

    [Key(0)]
    public ChangeSnapshot<GroupItem> Items { get; }
}
