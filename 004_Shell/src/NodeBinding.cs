/*
 * Immutable MessagePack record, with integer keys 0 and 1, pairing an authentication ticket with
 * an optional group id; a null GroupId means no group.
 */
using System;
using MessagePack;
using Obvilin.RelayCommunicationCommon;

[MessagePackObject(false)]
public sealed class NodeBinding : RecordBase
{
    private readonly AuthenticationTicket _node;
    private readonly Guid? _groupId;

    public NodeBinding(AuthenticationTicket node, Guid? groupId)
    {
        this._node = node;
        this._groupId = groupId;
    }
    
    [Key(0)]
    public AuthenticationTicket Node => this._node;
    
    [Key(1)]
    public Guid? GroupId => this._groupId;
}
