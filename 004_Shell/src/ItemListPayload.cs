using System.Collections.Generic;

using MessagePack;
using Obvilin.RelayCommunicationCommon;

/// <summary>
/// A message carrying a list of node references.
/// </summary>
[MessagePackObject]
public sealed class ItemListPayload : MessageBase2
{
    public ItemListPayload(IReadOnlyList<AuthenticationTicket> items)
        => Items = items;

    /// <summary>
    /// Key 0 fixes the MessagePack position. Changing it breaks exchange with peers using the
    /// current layout.
    /// </summary>
    [Key(0)]
    public IReadOnlyList<AuthenticationTicket> Items { get; }
}
