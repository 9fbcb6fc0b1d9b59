using System.Collections.Generic;
using MessagePack;

/// <summary>
/// Key 0 carries the enabled flag and key 1 the string property map. Keep these numbers stable for
/// serialized compatibility.
/// </summary>
[MessagePackObject]
public sealed class StatusMessage2 : MessageBase2 {
	private readonly bool isEnabled;

	private readonly IReadOnlyDictionary<string, string> properties;

	public StatusMessage2(bool isEnabled, IReadOnlyDictionary<string, string> properties)
	{
		this.isEnabled	= isEnabled;
		this.properties	= properties;
	}

	[Key(0)]
	public bool IsEnabled {
		get { return isEnabled; }
	}

	[Key(1)]
	public IReadOnlyDictionary<string, string> Properties {
		get { return properties; }
	}
}
