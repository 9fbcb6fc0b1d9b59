using System.Collections.Generic;
using System.Collections.Immutable;
using MessagePack;

/// <summary>
/// A MessagePack-serializable message containing a list of <see cref="AccountId"/> instances.
/// </summary>
[MessagePackObject]
public sealed class ItemsHolder : MessageBase2
{
    /// <summary>
    /// Returns a new instance of the <see cref="ItemsHolder"/> class.
    /// </summary>
    /// <param name="items">
    /// A list of <see cref="AccountId"/> instances.
    /// </param>
    public ItemsHolder(IReadOnlyList<AccountId> items)
    {
        // The list is stored as passed in, not copied. Key(0) fixes its position on the wire, so
        // the index must stay stable for peers to read it.
        this.Items = items;
    }

    /// <summary>
    /// A list of <see cref="AccountId"/> instances.
    /// </summary>
    [Key(0)]
    public IReadOnlyList<AccountId> Items { get; }
}
