using System;
using MsgPack.Serialization;

public sealed class MessageWithFile : MessageBase
{
    public MessageWithFile() { }

    /// <summary>
    /// MessagePack member indices fix the wire order; changing them breaks compatibility with peers
    /// that already serialize this message.
    /// </summary>
    [MessagePackMember(0)]
    public Guid ResponseToRequestID { get; set; }

    [MessagePackMember(1)]
    public byte[] File { get; set; }
}
