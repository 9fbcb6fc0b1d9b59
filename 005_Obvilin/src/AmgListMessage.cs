using MessagePack;
using System.Collections.Generic;

/// <summary>
/// Key(0) fixes the wire position of Items; the list is stored as given, not copied.
/// </summary>
[MessagePackObject]
public sealed class AmgListMessage : MessageBase
{
    private readonly IReadOnlyList<CollectionItem> items;

    public AmgListMessage(IReadOnlyList<CollectionItem> metadata) => items = metadata;

    [Key(0)]
    public IReadOnlyList<CollectionItem> Items => items;
}
