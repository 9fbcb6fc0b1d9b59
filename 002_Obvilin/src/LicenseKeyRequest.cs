/*
 * Message carrying a request ID, an array of qualified keys and an IncludeLicenseKey flag,
 * MessagePack-serialized by member index.
 */
using MsgPack.Serialization;
using System;

public sealed class LicenseKeyRequest: MessageBase
{
	#region Properties

	[MessagePackMember(0)]
	public Guid RequestID { get; set; }

	[MessagePackMember(1)]
	public String[] QualifiedKeys { get; set; }

	[MessagePackMember(2)]
	public Boolean IncludeLicenseKey { get; set; }

	#endregion
}
