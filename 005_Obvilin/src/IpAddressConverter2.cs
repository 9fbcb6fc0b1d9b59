using System;
using System.Collections.Concurrent;
using System.Net;

/// <summary>
/// Static utility properties and methods to simplify interacting with IP addresses.
/// </summary>
internal static class IpAddressConverter2 {
	private static readonly ConcurrentDictionary<string, IPAddress> parsedAddresses = new ConcurrentDictionary<string, IPAddress>(StringComparer.Ordinal);
	private static readonly ConcurrentDictionary<IPAddress, string> formattedAddresses = new ConcurrentDictionary<IPAddress, string>(AddressComparer.GetInstance());

	/// <summary>
	/// Tries to parse an IP address string, or returns null if it is not parsable.
	/// </summary>
	public static IPAddress ParseAddress(string text) {
		if (text == null) {
			return null;
		}
		IPAddress cached = null;
		// Only successful parses are cached. Unparsable text is parsed again on every call and
		// returns null.
		if (parsedAddresses.TryGetValue (text, out cached)) {
			return cached;
		}
		IPAddress address = null;
		if (IPAddress.TryParse (text, out address)) {
			// The indexer overwrites rather than adds, so two threads parsing the same text at
			// once both succeed.
			parsedAddresses[text] = address;
		}
		return address;
	}

	/// <summary>
	/// Converts an IP address to a string, or returns null if the IP address object is null.
	/// </summary>
	public static string FormatAddress(IPAddress address) {
		if (address == null) {
			return null;
		}
		// Under contention GetOrAdd may run the factory more than once. Only one result is stored.
		return formattedAddresses.GetOrAdd (address, (item) => { return item.ToString(); });
	}
}
