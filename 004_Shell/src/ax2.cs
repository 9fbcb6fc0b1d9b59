using System;
using MessagePack;

/// <summary>
/// Holds a ticket id and access level that never change after construction.
/// </summary>
public sealed class AuthTicket
{
	private readonly Guid id;
	private readonly Obvilin.RelayCommunicationCommon.AuthenticationTicketUserPermission credential;

	public AuthTicket(Guid ticketId, Obvilin.RelayCommunicationCommon.AuthenticationTicketUserPermission accessLevel)
	{
		id = ticketId;
		credential = accessLevel;
	}

	public Guid GetId()
	{
		return id;
	}

	public Obvilin.RelayCommunicationCommon.AuthenticationTicketUserPermission GetCredential()
	{
		return credential;
	}
}

/// <summary>
/// The parameterless form means enabled, so an attribute with no argument reads as true.
/// </summary>
[AttributeUsage(AttributeTargets.All)]
public sealed class ToggleAttribute : Attribute
{
	private readonly bool enabled;

	public ToggleAttribute()
		: this(true)
	{
	}

	public ToggleAttribute(bool isEnabled)
	{
		enabled = isEnabled;
	}

	public bool GetEnabled()
	{
		return enabled;
	}
}

/// <summary>
/// Carries only the request id, at key 0.
/// </summary>
[MessagePackObject(false)]
public sealed class RequestIdMessage : MessageBase2
{
	private readonly Guid requestId;

	public RequestIdMessage(Guid id)
	{
		requestId = id;
	}

	[MessagePack.KeyAttribute(0)]
	public Guid RequestId => requestId;
}

/// <summary>
/// A null ParentId is a valid value and is serialized as such.
/// </summary>
[MessagePackObject(false)]
public sealed class NodeLink : MessageBase2
{
	private readonly Guid nodeId;
	private readonly Guid? parentId;

	public NodeLink(Guid node, Guid? parent)
	{
		nodeId = node;
		parentId = parent;
	}

	[MessagePack.KeyAttribute(0)]
	public Guid NodeId => nodeId;

	[MessagePack.KeyAttribute(1)]
	public Guid? ParentId => parentId;
}

/// <summary>
/// Source and Target may be null; Key and Value are declared non-nullable.
/// </summary>
[MessagePackObject(false)]
public sealed class ConfigEntry
{
	private readonly string? source;
	private readonly string? target;
	private readonly string key;
	private readonly string value;

	public ConfigEntry(string? entrySource, string? entryTarget, string entryKey, string entryValue)
	{
		source = entrySource;
		target = entryTarget;
		key = entryKey;
		value = entryValue;
	}

	[MessagePack.KeyAttribute(0)]
	public string? Source => source;

	[MessagePack.KeyAttribute(1)]
	public string? Target => target;

	[MessagePack.KeyAttribute(2)]
	public string Key => key;

	[MessagePack.KeyAttribute(3)]
	public string Value => value;
}
