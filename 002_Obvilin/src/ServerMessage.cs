/*
 * Wraps a ReportBase for MessagePack, tagging its three known subtypes with one-letter type codes.
 */
using MsgPack.Serialization;

public sealed class ServerMessage
{
	public ServerMessage(ReportBase data)
	{
		Data = data;
	}

	[MessagePackKnownType("d", typeof(RelayNotice))]
	[MessagePackKnownType("c", typeof(NodeTallyReport))]
	[MessagePackKnownType("x", typeof(NodeRemovedNotice))]
	public ReportBase Data { get; set; }
}
