/*
 * MessagePack record carrying request headers, lists of client records and metadata items, and
 * optional error and status details, each wrapped in Envelope; integer keys 0 to 4 fix each
 * field's position.
 */
using System.Collections.Generic;
using MessagePack;

#nullable enable

[MessagePackObject]
public sealed class SyncPayload
{
	public SyncPayload(Envelope<RequestHeader> requestHeaders, IReadOnlyList<Envelope<ClientRecord>> responseItems, Envelope<ErrorInfo>? errorDetails, IReadOnlyList<Envelope<MetadataItem>> metadataItems, Envelope<StatusInfo>? statusDetails)
	{
		RequestHeaders = requestHeaders;
		ResponseItems = responseItems;
		ErrorDetails = errorDetails;
		MetadataItems = metadataItems;
		StatusDetails = statusDetails;
	}
	
	[Key(0)]
	public Envelope<RequestHeader> RequestHeaders { get; }

	[Key(1)]
	public IReadOnlyList<Envelope<ClientRecord>> ResponseItems { get; }

	/// <summary>
	/// Nullable, like StatusDetails; the two lists are not.
	/// </summary>
	[Key(2)]
	public Envelope<ErrorInfo>? ErrorDetails { get; }

	[Key(3)]
	public IReadOnlyList<Envelope<MetadataItem>> MetadataItems { get; }

	[Key(4)]
	public Envelope<StatusInfo>? StatusDetails { get; }
}
