using MessagePack;
using System;
using System.Collections.Generic;

/// <summary>
/// MessagePack keys 0 and 1 fix the wire order of Id and Ids; renumbering them breaks payloads
/// already serialized.
/// </summary>
[MessagePackObject]
public sealed class GuidListMessage : PayloadBase
{
    private readonly Guid id;
    private readonly IReadOnlyList<Guid> ids;

    public GuidListMessage(Guid machineGuid, IReadOnlyList<Guid> validMachineHashes)
    {
        id = machineGuid;
        ids = validMachineHashes;
    }

    [Key(0)]
    public Guid Id => id;

    [Key(1)]
    public IReadOnlyList<Guid> Ids => ids;
}
