/*
 * Base for MessagePack union payloads: each subtype is written with its union key, and
 * deserialization picks the subtype by that key, so renumbering breaks existing data.
 */
using MessagePack;

#nullable enable

[MessagePackObject]
[Union(0, typeof(HandshakeMessage))]
[Union(1, typeof(AddRequest))]
[Union(2, typeof(AckMessage))]
[Union(3, typeof(StateChange))]
[Union(4, typeof(SessionPayload))]
[Union(5, typeof(ApplyRequest))]
[Union(6, typeof(SessionIdRequest))]
[Union(7, typeof(SessionIdReply))]
[Union(8, typeof(InteractionBatch))]
[Union(9, typeof(QueryRequest))]
[Union(10, typeof(ResumeRequest))]
[Union(11, typeof(Acknowledgement))]
[Union(12, typeof(ConnectionUnion))]
[Union(13, typeof(GuidListMessage))]
[Union(14, typeof(ItemListMessage))]
public abstract class PayloadBase { }
