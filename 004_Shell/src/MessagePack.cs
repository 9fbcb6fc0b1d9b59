/*
 * Three MessagePack message types built on MessageBase2: a node state with name, description, host
 * and note, a list of GUIDs, and a wrapper around an optional ItemsMessage. Each is immutable
 * after construction and serialized by integer keys rather than property names.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

[MessagePack.MessagePackObject( false )]
public sealed class NodeState2 : MessageBase2
{
	private readonly string sapName;

	private readonly string? sapDescription;

	private readonly string sapHost;

	private readonly string? sapNote;

	public NodeState2( string sapName, string? sapDescription, string sapHost, string? sapNote )
	{
		this.sapName = sapName;
		this.sapDescription = sapDescription;
		this.sapHost = sapHost;
		this.sapNote = sapNote;
	}

	/// <summary>
	/// Key numbers fix each value's position in the serialized array, so changing them breaks
	/// compatibility with data already written.
	/// </summary>
	[MessagePack.Key( 0 )]
	public string Name => sapName;

	[MessagePack.Key( 1 )]
	public string? Description => sapDescription;

	[MessagePack.Key( 2 )]
	public string Host => sapHost;

	[MessagePack.Key( 3 )]
	public string? Note => sapNote;
}

[MessagePack.MessagePackObject( false )]
public sealed class IdListMessage : MessageBase2
{
	[MessagePack.Key( 0 )]
	public IReadOnlyList<Guid> Ids { get; }

	public IdListMessage(
		IReadOnlyList<Guid> value )
	{
		Ids = value;
	}
}

[MessagePack.MessagePackObject( false )]
public sealed class PayloadMessage2 : MessageBase2
{
	private readonly ItemsMessage? sapPayload;

	public PayloadMessage2( ItemsMessage? sapPayload )
	{
		this.sapPayload = sapPayload;
	}

	[MessagePack.Key( 0 )]
	public ItemsMessage? Payload => sapPayload;
}
