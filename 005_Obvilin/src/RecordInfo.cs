using MessagePack;
using System;

/// <summary>
/// The integer keys fix each field's position on the wire, so renumbering breaks existing payloads.
/// </summary>
[MessagePackObject(keyAsPropertyName: default)]
public sealed class RecordInfo {
	public RecordInfo() {
	}

	[Key(0)]
	public Guid Id { get; }
	[Key(1)]
	public string Name { get; }
	[Key(2)]
	public DateTime CreatedAt { get; }
	[Key(3)]
	public DateTime UpdatedAt { get; }
	[Key(4)]
	public string Description { get; }
	[Key(5)]
	public string? Notes { get; }
}
