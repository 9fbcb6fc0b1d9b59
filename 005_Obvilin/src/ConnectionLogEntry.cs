/*
 * Holds one immutable connection record: byte count, address range, session id, timestamp and a
 * list of details.
 */
using System;
using System.Collections.Generic;
using Obvilin.Common;

internal sealed class ConnectionLogEntry
{
	private readonly long _byteCount;
	private readonly IPRange _address;
	private readonly Guid _sessionId;
	private readonly DateTime _timestamp;
	private readonly IReadOnlyList<ConnectionDetail> _details;

	public ConnectionLogEntry(long byteCount, IPRange address, Guid sessionId, DateTime timestamp, IReadOnlyList<ConnectionDetail> details)
	{
		this._byteCount = byteCount;
		this._address = address;
		this._sessionId = sessionId;
		this._timestamp = timestamp;
		this._details = details;
	}

	public override string ToString()
	{
		// The format string and the four labels come from StringTable lookups. The details list is
		// not part of the text, so two entries that differ only in their details print the same.
		return string.Format(
			StringTable.GetPropertyName(-1584648928),
			new object[]
			{
				StringTable.GetPropertyName(-1584648987), this.GetByteCount(),
				StringTable.GetPropertyName(-1584645959), this.GetAddress(),
				StringTable.GetPropertyName(-1584645933), this.GetSessionId(),
				StringTable.GetPropertyName(-1584645997), this.GetTimestamp(),
			});
	}

	public long GetByteCount() => this._byteCount;

	public IPRange GetAddress() => this._address;

	public Guid GetSessionId() => this._sessionId;

	public DateTime GetTimestamp() => this._timestamp;

	public IReadOnlyList<ConnectionDetail> GetDetails() => this._details;
}
