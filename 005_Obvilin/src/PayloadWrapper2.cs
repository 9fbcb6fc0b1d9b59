/*
 * Exposes the given byte array as MessagePack key 0 without copying.
 */
using System.Collections.Immutable;

[MessagePack.MessagePackObject]
public sealed class PayloadWrapper2
{
	public PayloadWrapper2(byte[] key) => _key = key;

	[MessagePack.Key(0)]
	public byte[] Payload => _key;

	private readonly byte[] _key;
}
