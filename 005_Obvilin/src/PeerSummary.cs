using MessagePack;

[MessagePackObject(keyAsPropertyName: default)]
public sealed class PeerSummary {
	public PeerSummary(string key, bool enabled, byte level) {
		this.Key = key;
		this.Enabled = enabled;
		this.Level = level;
	}

	[Key(0)]
	public string Key { get; set; }
	[Key(1)]
	public bool Enabled { get; set; }
	/// <summary>
	/// Level is a byte, so only 0 to 255 fits. Keys 0 to 2 fix the serialized order.
	/// </summary>
	[Key(2)]
	public byte Level { get; set; }
}
