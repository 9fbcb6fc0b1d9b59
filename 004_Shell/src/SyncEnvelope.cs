using System;
using System.Collections.Generic;
using MessagePack;

/// <summary>
/// Payload, Signature and Chunks may each be null; key 4 carries the node id.
/// </summary>
[MessagePackObject(false)]
public sealed class SyncEnvelope : MessageBase2
{
	private readonly bool isCompressed;
	private readonly byte[]? payload;
	private readonly string? signature;
	private readonly IReadOnlyList<byte[]>? chunks;
	private readonly Guid nodeId;

	public SyncEnvelope(bool compressed, byte[]? data, string? dataSignature, IReadOnlyList<byte[]>? dataChunks, Guid node)
	{
		isCompressed = compressed;
		payload = data;
		chunks = dataChunks;
		nodeId = node;
		signature = dataSignature;
	}

	[MessagePack.KeyAttribute(0)]
	public bool IsCompressed => isCompressed;

	[MessagePack.KeyAttribute(1)]
	public byte[]? Payload => payload;

	[MessagePack.KeyAttribute(2)]
	public string? Signature => signature;

	[MessagePack.KeyAttribute(3)]
	public IReadOnlyList<byte[]>? Chunks { get { return chunks; } }

	[MessagePack.KeyAttribute(4)]
	public Guid NodeID => nodeId;
}
