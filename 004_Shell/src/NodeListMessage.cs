/*
 * MessagePack message whose only content is a change snapshot of node records, written under key 0
 * and set at construction.
 */
using System.Net.WebSockets;
using System.Text.Json;
using MessagePack;
using MessagePack.Formatters;
using Microsoft.Extensions.Logging;

[MessagePackObject(false)]
public sealed class NodeListMessage
{
    private readonly ChangeSnapshot<NodeRecord> nodes;

    public NodeListMessage(ChangeSnapshot<NodeRecord> nodes)
    {
        this.nodes = nodes;
    }

    [MessagePack.Key((byte)0)]
    public ChangeSnapshot<NodeRecord> Nodes
    {
        get
        {
            return this.nodes;
        }
    }
}
