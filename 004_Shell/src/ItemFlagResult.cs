using System.Collections.Generic;

/// <summary>
/// A flag together with an optional list of items
/// </summary>
[MessagePack.MessagePackObject(false)]
public sealed class ItemFlagResult : MessageBase2
{
    private readonly bool enabled;
    /// <summary>
    /// Null is kept distinct from an empty list and serialized as nil.
    /// </summary>
    private readonly IReadOnlyList<ItemInfo>? items;
    public ItemFlagResult(bool enabled, IReadOnlyList<ItemInfo>? items)
    {
        this.enabled = enabled;
        this.items = items;
    }
    /// <summary>
    /// Keys 0 and 1 are fixed positions in the serialized array.
    /// </summary>
    [MessagePack.Key(0)]
    public bool Enabled { get => this.enabled; }
    [MessagePack.Key(1)]
    public IReadOnlyList<ItemInfo>? Items { get => this.items; }
}
