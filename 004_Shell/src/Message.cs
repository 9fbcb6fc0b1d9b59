using MessagePack;

/// <summary>
/// The network protocol messages.
/// </summary>
[MessagePack.Union(0, typeof(ProofChain))]
[MessagePack.Union(1, typeof(EmptyCondition))]
[MessagePack.Union(2, typeof(ServiceConfigRecord))]
[MessagePack.MessagePackObject(false)]
public abstract class Message {
	/// <summary>
	/// Protected so only derived message types can be built; the Union tags above are the wire type
	/// codes and must stay fixed.
	/// </summary>
	protected Message() {}
}
