using MessagePack;

[MessagePackObject(keyAsPropertyName: default)]
public sealed class Acknowledgement : PayloadBase {
	public Acknowledgement(bool enabled) {
		this.Flag = enabled;
	}

	/// <summary>
	/// Key 0 fixes Flag's position in the serialized form. Renumbering breaks reading earlier
	/// payloads.
	/// </summary>
	[Key(0)]
	public bool Flag { get; }
}
