using System;
using MessagePack;

/// <summary>
/// Key indices are the serialized layout; keep them stable when adding members.
/// </summary>
[MessagePackObject]
public sealed class NodeKeyBundle : MessageBase2
{
    [Key(0)]
    public byte[] KeyOne { get; }

    [Key(1)]
    public byte[] KeyTwo { get; }

    [Key(2)]
    public byte[] KeyThree { get; }

    [Key(3)]
    public byte[] KeyFour { get; }

    [Key(4)]
    public Guid NodeID { get; }

    /// <summary>
    /// Nullable, so the flags may be absent from a message.
    /// </summary>
    [Key(5)]
    public Tuple<byte, byte, byte, byte>? Flags { get; }

    public NodeKeyBundle(byte[] keyOne, byte[] keyTwo, byte[] keyThree, byte[] keyFour, Guid nodeID, Tuple<byte, byte, byte, byte>? flags)
    {
        this.KeyOne = keyOne;
        this.KeyTwo = keyTwo;
        this.KeyThree = keyThree;
        this.KeyFour = keyFour;
        this.NodeID = nodeID;
        this.Flags = flags;
    }
}

/// <summary>
/// Key attributes are required here; index 0 is the serialized slot.
/// </summary>
[MessagePackObject(false)]
public sealed class EnabledMessage : MessageBase2
{
    public EnabledMessage(bool enabled)
    {
        this.Enabled = enabled;
    }

    [Key(0)]
    public bool Enabled { get; }
}

[MessagePackObject(false)]
public sealed class SessionState : MessageBase2
{
    public SessionState(bool enabled, StateData state)
    {
        this.Enabled = enabled;
        this.State = state;
    }

    [Key(0)]
    public bool Enabled { get; }

    [Key(1)]
    public StateData State { get; }
}

/// <summary>
/// Union tags 0 and 1 pick the concrete type when reading; they must never be reassigned.
/// </summary>
[MessagePackObject]
[Union(0, typeof(CommandRequest))]
[Union(1, typeof(LicenseGroupInfo))]
public abstract class Listing { }
