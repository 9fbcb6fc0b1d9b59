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
	public Guid Id { get; set; }
	[Key(1)]
	public string Name { get; set; }
	[Key(2)]
	public DateTime CreatedAt { get; set; }
	[Key(3)]
	public DateTime UpdatedAt { get; set; }
	[Key(4)]
	public string Description { get; set; }
	[Key(5)]
	public string? Notes { get; set; }
}
