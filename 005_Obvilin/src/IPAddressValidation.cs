/*
 * Extension guards that throw ArgumentException, naming the caller's parameter, when an address is
 * not of the required family: IPv4 or IPv6, IPv4 only, or IPv6 only.
 */
using System;
using System.Net;
using System.Net.Sockets;

public static class IPAddressValidation
{
	public static void EnsureIpv4OrIpv6(this IPAddress address, string nameValue)
	{
		// Any other family, such as an unspecified or Unix domain one, fails.
		if (address.AddressFamily != AddressFamily.InterNetwork &&
			address.AddressFamily != AddressFamily.InterNetworkV6)
		{
			ThrowInvalidFamily(nameValue);
		}
	}

	/// <summary>
	/// The message is the text IPAddress and nameValue becomes ParamName.
	/// </summary>
	public static void ThrowInvalidFamily(string nameValue) =>
		throw new ArgumentException(nameof(IPAddress), nameValue);

	public static void EnsureIpv4(this IPAddress address, string nameValue)
	{
		if (address.AddressFamily != AddressFamily.InterNetwork)
		{
			ThrowNotIpv4(nameValue);
		}
	}

	public static void ThrowNotIpv4(string nameValue) =>
		throw new ArgumentException(nameof(IPAddress.AddressFamily) + " must be " + nameof(AddressFamily.InterNetwork), nameValue);

	public static void EnsureIpv6(this IPAddress address, string nameValue)
	{
		if (address.AddressFamily != AddressFamily.InterNetworkV6)
		{
			ThrowNotIpv6(nameValue);
		}
	}

	public static void ThrowNotIpv6(string nameValue) =>
		throw new ArgumentException(nameof(IPAddress.AddressFamily) + " must be " + nameof(AddressFamily.InterNetworkV6), nameValue);
}
