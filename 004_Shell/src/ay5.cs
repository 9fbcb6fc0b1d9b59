using System;
using System.Collections.Generic;
using MessagePack;

/// <summary>
/// Serialized through ToBytes as a RecordBase.
/// </summary>
[MessagePackObject(false)]
public sealed class RecordBatch : RecordBase
{
	private readonly IReadOnlyList<GroupMembership2> records;

	public RecordBatch(IReadOnlyList<GroupMembership2> memberships)
	{
		records = memberships;
	}

	[MessagePack.KeyAttribute(0)]
	public IReadOnlyList<GroupMembership2> Records => records;
}

/// <summary>
/// Single shared instance; the private constructor leaves FullRecord and ShortRecord null.
/// </summary>
internal sealed class IdentityState : AuthChallenge
{
	private readonly (Guid, string, string)? identity;
	private readonly (Guid, string)? summary;

	private IdentityState()
	{
	}

	private static readonly IdentityState instance = new IdentityState();

	public static IdentityState GetInstance()
	{
		return instance;
	}

	/// <summary>
	/// Returns the default of DefaultMarker.
	/// </summary>
	public DefaultMarker GetState()
	{
		return default;
	}

	public (Guid, string, string)? FullRecord
	{
		get {
			return identity;
		}
	}

	public (Guid, string)? ShortRecord
	{
		get {
			return summary;
		}
	}
}
