/*
 * Wraps a list of pairing records as a MessagePack payload, serializing the list under key zero.
 */
using MessagePack;
using System.Collections.Generic;

[MessagePackObject]
[Level(1)]
[ByteTag(0)]
public sealed class ApplyRequest : PayloadBase
{
    private readonly IReadOnlyList<PairingRecord> items;

    public ApplyRequest(IReadOnlyList<PairingRecord> items)
    {
        // Keeps the caller's list reference as given, without a null check.
        this.items = items;
    }

    [Key(0)]
    public IReadOnlyList<PairingRecord> Items => items;
}
