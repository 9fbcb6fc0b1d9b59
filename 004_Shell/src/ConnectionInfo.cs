using MessagePack;

/// <summary>
/// All four strings are serialized by position, keys 0 to 3. Reordering keys changes what older
/// peers read.
/// </summary>
[MessagePackObject]
public sealed class ConnectionInfo {
	private readonly string host;

	private readonly string path;

	private readonly string region;

	private readonly string token;

	public ConnectionInfo(string host, string path, string region,
		string
		token)
	{
		this.host	= host;
		this.path	= path;
		this.region	= region;
		this.token	= token;
	}

	[Key(0)]
	public string Host {
		get { return host; }
	}

	[Key(1)]
	public string Path {
		get { return path; }
	}

	[Key(2)]
	public string Region {
		get { return region; }
	}

	[Key(3)]
	public string Token {
		get { return token; }
	}
}
