using System;
using MessagePack;
using Shell;
using Obvilin.RelayCommunicationCommon;

/// <summary>
/// Pairs a node id with its access level for serialization.
/// </summary>
[MessagePackObject(false)]
public sealed class NodeRecord2
{
    private readonly Guid nodeId;
    private readonly AuthenticationTicketUserPermission details;

    public NodeRecord2(Guid a, AuthenticationTicketUserPermission b)
    {
        nodeId = a;
        details = b;
    }

    [Key(0)]
    public Guid NodeID
    {
        get
        {
            return nodeId;
        }
    }

    /// <summary>
    /// Named Details but holds the AuthenticationTicketUserPermission value.
    /// </summary>
    [Key(1)]
    public AuthenticationTicketUserPermission Details
    {
        get
        {
            return details;
        }
    }
}
