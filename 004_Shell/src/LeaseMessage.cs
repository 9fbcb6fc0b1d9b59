using System;
using MessagePack;

/// <summary>
/// Six positional keys, 0 to 5. Signature is the only member allowed to be null. Issued and Expires
/// are stored as given, with no check that Expires follows Issued.
/// </summary>
[MessagePackObject]
public sealed class LeaseMessage {
	private readonly string id;

	private readonly string ipAddress;

	private readonly DateTime issued;

	private readonly DateTime expires;

	private readonly string countryCode;

	private readonly string? signature;

	public LeaseMessage(string id, string ipAddress, DateTime issued, DateTime expires, string countryCode,
		string? signature)
	{
		this.id	= id;
		this.ipAddress	= ipAddress;
		this.issued	= issued;
		this.expires = expires;
		this.countryCode = countryCode;
		this.signature = signature;
	}

	[Key(0)]
	public string Id {
		get { return id; }
	}

	[Key(1)]
	public string IPAddress {
		get { return ipAddress; }
	}

	[Key(2)]
	public DateTime Issued {
		get { return issued; }
	}

	[Key(3)]
	public DateTime Expires {
		get { return expires; }
	}

	[Key(4)]
	public string CountryCode {
		get { return countryCode; }
	}

	[Key(5)]
	public string? Signature {
		get { return signature; }
	}
}
