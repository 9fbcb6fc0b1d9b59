using MessagePack;

[MessagePackObject(false)]
public sealed class BinaryPayload2
{
	public BinaryPayload2(byte[] bytes) => Bytes = bytes;

	[Key(0)]
	public byte[] Bytes { get; }
}
