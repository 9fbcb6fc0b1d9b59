/*
 * Defines IPRange, the abstract base for IPv4 and IPv6 address ranges, and the helpers that build,
 * parse, merge and split them. Factory methods turn address pairs, CIDR prefixes, dotted netmasks
 * or strings into either an IPSingle (one address) or an IPSpan (first to last), and return null
 * or throw when the input is not valid. Prefix inputs are converted through the netmask tables
 * into a network and broadcast pair by FromMask. The nested CidrSplitter goes the other way: it
 * cuts an arbitrary first-to-last interval into the fewest aligned CIDR blocks. Derived classes
 * supply containment, exclusion, comparison and counting through the abstract members.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Numerics;
using System.Text.RegularExpressions;

namespace Obvilin.Common
{
	/// <summary>
	/// A range of IP addresses.
	/// </summary>
	[Serializable]
	public abstract class IPRange : IComparable<IPRange>, IComparable, IEquatable<IPRange>
	{
		#region Special IP addresses

		/// <summary>
		/// Index n holds the IPv4 mask with the top n bits set, so a prefix length indexes it
		/// directly; index 32 is the all-ones mask that FromMask treats as a single address.
		/// </summary>
		private static readonly IPAddress[] ipv4Netmasks = new[]
		{
			IPAddress.Parse("0.0.0.0"), // /0
			IPAddress.Parse("128.0.0.0"),
			IPAddress.Parse("192.0.0.0"),
			IPAddress.Parse("224.0.0.0"),
			IPAddress.Parse("240.0.0.0"),
			IPAddress.Parse("248.0.0.0"),
			IPAddress.Parse("252.0.0.0"),
			IPAddress.Parse("254.0.0.0"),
			IPAddress.Parse("255.0.0.0"), // /8
			IPAddress.Parse("255.128.0.0"),
			IPAddress.Parse("255.192.0.0"),
			IPAddress.Parse("255.224.0.0"),
			IPAddress.Parse("255.240.0.0"),
			IPAddress.Parse("255.248.0.0"),
			IPAddress.Parse("255.252.0.0"),
			IPAddress.Parse("255.254.0.0"),
			IPAddress.Parse("255.255.0.0"), // /16
			IPAddress.Parse("255.255.128.0"),
			IPAddress.Parse("255.255.192.0"),
			IPAddress.Parse("255.255.224.0"),
			IPAddress.Parse("255.255.240.0"),
			IPAddress.Parse("255.255.248.0"),
			IPAddress.Parse("255.255.252.0"),
			IPAddress.Parse("255.255.254.0"),
			IPAddress.Parse("255.255.255.0"), // /24
			IPAddress.Parse("255.255.255.128"),
			IPAddress.Parse("255.255.255.192"),
			IPAddress.Parse("255.255.255.224"),
			IPAddress.Parse("255.255.255.240"),
			IPAddress.Parse("255.255.255.248"),
			IPAddress.Parse("255.255.255.252"),
			IPAddress.Parse("255.255.255.254"),
			IPAddress.Parse("255.255.255.255") // /32
		};

		/// <summary>
		/// Index n holds the IPv6 mask with the top n of 128 bits set, so it is indexed by prefix
		/// length like the IPv4 table; index 128 is the all-ones mask FromMask checks for.
		/// </summary>
		private static readonly IPAddress[] ipv6Netmasks = new[]
		{
			IPAddress.Parse("::"), // /0
			IPAddress.Parse("8000::"),
			IPAddress.Parse("c000::"),
			IPAddress.Parse("e000::"),
			IPAddress.Parse("f000::"),
			IPAddress.Parse("f800::"),
			IPAddress.Parse("fc00::"),
			IPAddress.Parse("fe00::"),
			IPAddress.Parse("ff00::"), // /8
			IPAddress.Parse("ff80::"),
			IPAddress.Parse("ffc0::"),
			IPAddress.Parse("ffe0::"),
			IPAddress.Parse("fff0::"),
			IPAddress.Parse("fff8::"),
			IPAddress.Parse("fffc::"),
			IPAddress.Parse("fffe::"),
			IPAddress.Parse("ffff::"), // /16
			IPAddress.Parse("ffff:8000::"),
			IPAddress.Parse("ffff:c000::"),
			IPAddress.Parse("ffff:e000::"),
			IPAddress.Parse("ffff:f000::"),
			IPAddress.Parse("ffff:f800::"),
			IPAddress.Parse("ffff:fc00::"),
			IPAddress.Parse("ffff:fe00::"),
			IPAddress.Parse("ffff:ff00::"), // /24
			IPAddress.Parse("ffff:ff80::"),
			IPAddress.Parse("ffff:ffc0::"),
			IPAddress.Parse("ffff:ffe0::"),
			IPAddress.Parse("ffff:fff0::"),
			IPAddress.Parse("ffff:fff8::"),
			IPAddress.Parse("ffff:fffc::"),
			IPAddress.Parse("ffff:fffe::"),
			IPAddress.Parse("ffff:ffff::"), // /32
			IPAddress.Parse("ffff:ffff:8000::"),
			IPAddress.Parse("ffff:ffff:c000::"),
			IPAddress.Parse("ffff:ffff:e000::"),
			IPAddress.Parse("ffff:ffff:f000::"),
			IPAddress.Parse("ffff:ffff:f800::"),
			IPAddress.Parse("ffff:ffff:fc00::"),
			IPAddress.Parse("ffff:ffff:fe00::"),
			IPAddress.Parse("ffff:ffff:ff00::"), // /40
			IPAddress.Parse("ffff:ffff:ff80::"),
			IPAddress.Parse("ffff:ffff:ffc0::"),
			IPAddress.Parse("ffff:ffff:ffe0::"),
			IPAddress.Parse("ffff:ffff:fff0::"),
			IPAddress.Parse("ffff:ffff:fff8::"),
			IPAddress.Parse("ffff:ffff:fffc::"),
			IPAddress.Parse("ffff:ffff:fffe::"),
			IPAddress.Parse("ffff:ffff:ffff::"), // /48
			IPAddress.Parse("ffff:ffff:ffff:8000::"),
			IPAddress.Parse("ffff:ffff:ffff:c000::"),
			IPAddress.Parse("ffff:ffff:ffff:e000::"),
			IPAddress.Parse("ffff:ffff:ffff:f000::"),
			IPAddress.Parse("ffff:ffff:ffff:f800::"),
			IPAddress.Parse("ffff:ffff:ffff:fc00::"),
			IPAddress.Parse("ffff:ffff:ffff:fe00::"),
			IPAddress.Parse("ffff:ffff:ffff:ff00::"), // /56
			IPAddress.Parse("ffff:ffff:ffff:ff80::"),
			IPAddress.Parse("ffff:ffff:ffff:ffc0::"),
			IPAddress.Parse("ffff:ffff:ffff:ffe0::"),
			IPAddress.Parse("ffff:ffff:ffff:fff0::"),
			IPAddress.Parse("ffff:ffff:ffff:fff8::"),
			IPAddress.Parse("ffff:ffff:ffff:fffc::"),
			IPAddress.Parse("ffff:ffff:ffff:fffe::"),
			IPAddress.Parse("ffff:ffff:ffff:ffff::"), // /64
			IPAddress.Parse("ffff:ffff:ffff:ffff:8000::"),
			IPAddress.Parse("ffff:ffff:ffff:ffff:c000::"),
			IPAddress.Parse("ffff:ffff:ffff:ffff:e000::"),
			IPAddress.Parse("ffff:ffff:ffff:ffff:f000::"),
			IPAddress.Parse("ffff:ffff:ffff:ffff:f800::"),
			IPAddress.Parse("ffff:ffff:ffff:ffff:fc00::"),
			IPAddress.Parse("ffff:ffff:ffff:ffff:fe00::"),
			IPAddress.Parse("ffff:ffff:ffff:ffff:ff00::"), // /72
			IPAddress.Parse("ffff:ffff:ffff:ffff:ff80::"),
			IPAddress.Parse("ffff:ffff:ffff:ffff:ffc0::"),
			IPAddress.Parse("ffff:ffff:ffff:ffff:ffe0::"),
			IPAddress.Parse("ffff:ffff:ffff:ffff:fff0::"),
			IPAddress.Parse("ffff:ffff:ffff:ffff:fff8::"),
			IPAddress.Parse("ffff:ffff:ffff:ffff:fffc::"),
			IPAddress.Parse("ffff:ffff:ffff:ffff:fffe::"),
			IPAddress.Parse("ffff:ffff:ffff:ffff:ffff::"), // /80
			IPAddress.Parse("ffff:ffff:ffff:ffff:ffff:8000::"),
			IPAddress.Parse("ffff:ffff:ffff:ffff:ffff:c000::"),
			IPAddress.Parse("ffff:ffff:ffff:ffff:ffff:e000::"),
			IPAddress.Parse("ffff:ffff:ffff:ffff:ffff:f000::"),
			IPAddress.Parse("ffff:ffff:ffff:ffff:ffff:f800::"),
			IPAddress.Parse("ffff:ffff:ffff:ffff:ffff:fc00::"),
			IPAddress.Parse("ffff:ffff:ffff:ffff:ffff:fe00::"),
			IPAddress.Parse("ffff:ffff:ffff:ffff:ffff:ff00::"), // /88
			IPAddress.Parse("ffff:ffff:ffff:ffff:ffff:ff80::"),
			IPAddress.Parse("ffff:ffff:ffff:ffff:ffff:ffc0::"),
			IPAddress.Parse("ffff:ffff:ffff:ffff:ffff:ffe0::"),
			IPAddress.Parse("ffff:ffff:ffff:ffff:ffff:fff0::"),
			IPAddress.Parse("ffff:ffff:ffff:ffff:ffff:fff8::"),
			IPAddress.Parse("ffff:ffff:ffff:ffff:ffff:fffc::"),
			IPAddress.Parse("ffff:ffff:ffff:ffff:ffff:fffe::"),
			IPAddress.Parse("ffff:ffff:ffff:ffff:ffff:ffff::"), // /96
			IPAddress.Parse("ffff:ffff:ffff:ffff:ffff:ffff:8000:0"),
			IPAddress.Parse("ffff:ffff:ffff:ffff:ffff:ffff:c000:0"),
			IPAddress.Parse("ffff:ffff:ffff:ffff:ffff:ffff:e000:0"),
			IPAddress.Parse("ffff:ffff:ffff:ffff:ffff:ffff:f000:0"),
			IPAddress.Parse("ffff:ffff:ffff:ffff:ffff:ffff:f800:0"),
			IPAddress.Parse("ffff:ffff:ffff:ffff:ffff:ffff:fc00:0"),
			IPAddress.Parse("ffff:ffff:ffff:ffff:ffff:ffff:fe00:0"),
			IPAddress.Parse("ffff:ffff:ffff:ffff:ffff:ffff:ff00:0"), // /104
			IPAddress.Parse("ffff:ffff:ffff:ffff:ffff:ffff:ff80:0"),
			IPAddress.Parse("ffff:ffff:ffff:ffff:ffff:ffff:ffc0:0"),
			IPAddress.Parse("ffff:ffff:ffff:ffff:ffff:ffff:ffe0:0"),
			IPAddress.Parse("ffff:ffff:ffff:ffff:ffff:ffff:fff0:0"),
			IPAddress.Parse("ffff:ffff:ffff:ffff:ffff:ffff:fff8:0"),
			IPAddress.Parse("ffff:ffff:ffff:ffff:ffff:ffff:fffc:0"),
			IPAddress.Parse("ffff:ffff:ffff:ffff:ffff:ffff:fffe:0"),
			IPAddress.Parse("ffff:ffff:ffff:ffff:ffff:ffff:ffff:0"), // /112
			IPAddress.Parse("ffff:ffff:ffff:ffff:ffff:ffff:ffff:8000"),
			IPAddress.Parse("ffff:ffff:ffff:ffff:ffff:ffff:ffff:c000"),
			IPAddress.Parse("ffff:ffff:ffff:ffff:ffff:ffff:ffff:e000"),
			IPAddress.Parse("ffff:ffff:ffff:ffff:ffff:ffff:ffff:f000"),
			IPAddress.Parse("ffff:ffff:ffff:ffff:ffff:ffff:ffff:f800"),
			IPAddress.Parse("ffff:ffff:ffff:ffff:ffff:ffff:ffff:fc00"),
			IPAddress.Parse("ffff:ffff:ffff:ffff:ffff:ffff:ffff:fe00"),
			IPAddress.Parse("ffff:ffff:ffff:ffff:ffff:ffff:ffff:ff00"), // /120
			IPAddress.Parse("ffff:ffff:ffff:ffff:ffff:ffff:ffff:ff80"),
			IPAddress.Parse("ffff:ffff:ffff:ffff:ffff:ffff:ffff:ffc0"),
			IPAddress.Parse("ffff:ffff:ffff:ffff:ffff:ffff:ffff:ffe0"),
			IPAddress.Parse("ffff:ffff:ffff:ffff:ffff:ffff:ffff:fff0"),
			IPAddress.Parse("ffff:ffff:ffff:ffff:ffff:ffff:ffff:fff8"),
			IPAddress.Parse("ffff:ffff:ffff:ffff:ffff:ffff:ffff:fffc"),
			IPAddress.Parse("ffff:ffff:ffff:ffff:ffff:ffff:ffff:fffe"),
			IPAddress.Parse("ffff:ffff:ffff:ffff:ffff:ffff:ffff:ffff") // /128
		};

		#endregion
		#region Regex, operators and instantiators

		/// <summary>
		/// Group 1 matches a run of uppercase hex digits, dots, colons and slashes from the start;
		/// group 2, when present, matches the same kind of run after a dash. No IgnoreCase option
		/// is given, so lowercase hex letters do not match.
		/// </summary>
		protected static readonly Regex regex =
			new Regex(@"^([0-9A-F.:/]+)(?:-([0-9A-F.:/]+)| ?\B$)");

		/// <summary>
		/// Returns null instead of throwing for non-IP families, mixed families or a reversed pair.
		/// Equal bounds give an IPSingle; otherwise an IPSpan.
		/// </summary>
		public static IPRange FromAddresses(IPAddress first, IPAddress last)
		{
			if (first.AddressFamily != AddressFamily.InterNetwork &&
				first.AddressFamily != AddressFamily.InterNetworkV6)
				return null;

			if (last.AddressFamily != first.AddressFamily)
				return null;

			// Equality is checked before ordering, so two equal addresses never reach the IPSpan
			// constructor.
			if (first.Equals(last))
				return new IPSingle(first);

			if (AddressComparison.LessThan(last, first))
				return null;

			return new IPSpan(first, last);
		}

		/// <summary>
		/// Determines whether the provided range has the same first and last address as the current range.
		/// </summary>
		public bool HasSameBounds(IPRange other)
		{
			if (other == null)
				throw new ArgumentNullException(nameof(other));

			// Compares the bounds with IPAddress.Equals, so an IPSingle and an IPSpan whose start
			// and end are the same address count as having the same bounds.
			return this.StartAddress().Equals(other.StartAddress()) &&
				this.EndAddress().Equals(other.EndAddress());
		}

		/// <summary>
		/// Determines if this IP range is only a single IP, and not a range of IPs.
		/// For instance, "192.168.2.31" would return true, and "192.168.2.0/24" would return false.
		/// </summary>
		public bool IsSingle()
		{
			return StartAddress().Equals(EndAddress());
		}

		/// <summary>
		/// Splits the current IP range by the provided ranges, resulting in a collection containing the addresses that exist
		/// in the current range, but not in any of the provided ones.
		/// </summary>
		public IPRange[] ExcludeAll(IPRange[] ranges)
		{
			// Starts from this range and subtracts each excluded range in turn from every piece
			// left so far; an empty ranges array returns an array holding only this range.
			var result = new List<IPRange> { this };

			foreach (var b in ranges)
			{
				var resultPart = new List<IPRange>();

				foreach (var a in result)
					resultPart.AddRange(a.Exclude(b));

				result = resultPart;
			}

			return result.ToArray();
		}

		/// <summary>
		/// Callers that already hold a validated IPv6 address use this path; the address's host
		/// bits need not be zero, because FromMask clears them.
		/// </summary>
		private static IPRange FromIpv6Prefix(IPAddress ip, byte netmask)
		{
			IPAddressValidation.EnsureIpv6(ip, "address");

			if (netmask > 128)
				throw new ArgumentOutOfRangeException(nameof(netmask), netmask, "Netmask value must be 0 <= netmask <= 128.");

			// A /128 is answered directly as an IPSingle, which matches what FromMask would return
			// for the all-ones mask.
			if (netmask == 128)
				return new IPSingle(ip);

			return FromMask(ip, ipv6Netmasks[netmask]);
		}

		/// <summary>
		/// Converts an IP address with a netmask, in CIDR notation, to a range.
		/// For instance, the address 127.0.0.1 and netmask 24 will return an IPSpan beginning with 127.0.0.0, and ending with 127.0.0.255.
		/// </summary>
		public static IPRange FromPrefix(IPAddress ip, byte netmask)
		{
			if (ip == null)
				throw new ArgumentNullException(nameof(ip));

			IPAddressValidation.EnsureIpv4OrIpv6(ip, "address");

			// Any family other than InterNetwork has already been rejected by EnsureIpv4OrIpv6, so
			// the else branch only sees IPv6.
			if (ip.AddressFamily == AddressFamily.InterNetwork)
				return FromIpv4Prefix(ip, netmask);
			else
				return FromIpv6Prefix(ip, netmask);
		}

		private static IPRange FromIpv4Prefix(IPAddress ip, byte netmask)
		{
			IPAddressValidation.EnsureIpv4(ip, "address");

			if (netmask > 32)
				throw new ArgumentOutOfRangeException(nameof(netmask), netmask, "Netmask value must be 0 <= netmask <= 32.");

			if (netmask == 32)
				return new IPSingle(ip);

			return FromMask(ip, ipv4Netmasks[netmask]);
		}

		/// <summary>
		/// Converts a starting IP address and a netmask (255.255.254.0, etc.) to an IP range.
		/// For instance, IP 127.0.0.0 and a netmask of 255.0.0.0 will return the range 127.0.0.0-127.255.255.255.
		/// Note that if the netmask covers all bits of the address, a single IP is returned.
		/// </summary>
		public static IPRange FromMask(IPAddress ip, IPAddress netmask)
		{
			if (ip == null)
				throw new ArgumentNullException(nameof(ip));

			if (netmask == null)
				throw new ArgumentNullException(nameof(netmask));

			IPAddressValidation.EnsureIpv4OrIpv6(ip, "address");
			IPAddressValidation.EnsureIpv4OrIpv6(netmask, nameof(netmask));

			if (ip.AddressFamily != netmask.AddressFamily)
				throw new ArgumentOutOfRangeException(nameof(netmask), "Netmask address family must match the provided IP address family.");

			// The all-ones mask of the address's family marks a range of exactly one address.
			var full = ip.AddressFamily == AddressFamily.InterNetworkV6 ?
				ipv6Netmasks[128] :
				ipv4Netmasks[32];

			// The static object.Equals is used, which defers to IPAddress.Equals and compares
			// address values rather than references.
			if (Equals(netmask, full))
				return new IPSingle(ip);

			// Both byte arrays have the same length because the families were checked to match: 4
			// bytes for IPv4 and 16 for IPv6, in network byte order.
			var ipBytes = ip.GetAddressBytes();
			var netmaskBytes = netmask.GetAddressBytes();
			var networkBytes = new byte[ipBytes.Length];
			var broadcastBytes = new byte[ipBytes.Length];

			for (int byteIndex = 0; byteIndex < ipBytes.Length; byteIndex++)
			{
				// Apply netmask to first and last IP
				networkBytes[byteIndex] = (byte)(ipBytes[byteIndex] & netmaskBytes[byteIndex]);
				broadcastBytes[byteIndex] = (byte)(ipBytes[byteIndex] | ~netmaskBytes[byteIndex]);
			}

			var network = new IPAddress(networkBytes);
			var broadcast = new IPAddress(broadcastBytes);

			// The mask is not checked for contiguous bits; any mask that is not all ones produces
			// an IPSpan from the AND result to the OR result.
			return new IPSpan(network, broadcast);
		}

		/// <summary>
		/// The operators go through the shared RangeEquality and IpRangeComparer instances rather
		/// than the virtual Equals and CompareTo, so both operands may be null without a member
		/// call on them.
		/// </summary>
		public static bool operator ==(IPRange a, IPRange b) => RangeEquality.GetInstance().Equals(a, b);

		public static bool operator !=(IPRange a, IPRange b) => !RangeEquality.GetInstance().Equals(a, b);

		public static bool operator <(IPRange a, IPRange b) => IpRangeComparer.GetInstance().Compare(a, b) < 0;

		public static bool operator >(IPRange a, IPRange b) => IpRangeComparer.GetInstance().Compare(a, b) > 0;

		public static bool operator <=(IPRange a, IPRange b) => IpRangeComparer.GetInstance().Compare(a, b) <= 0;

		public static bool operator >=(IPRange a, IPRange b) => IpRangeComparer.GetInstance().Compare(a, b) >= 0;

		/// <summary>
		/// Sorts the input, then combines neighbours that overlap or touch. An empty input returns
		/// an empty list, and a range with no mergeable neighbour is kept as passed in.
		/// </summary>
		public static IEnumerable<IPRange> Merge(IEnumerable<IPRange> ranges)
		{
			var orderedList = ranges
				.OrderBy(x => x, IpRangeComparer.GetInstance())
				.ToList();

			// The bound is re-read on every pass because merging removes items; only neighbours i
			// and i+1 are compared, so merging depends on the sort placing combinable ranges next
			// to each other.
			for (int i = 0; i < orderedList.Count - 1; i++)
			{
				while (i != orderedList.Count - 1 && AddressComparison.LessOrEqualTo(orderedList[i + 1].StartAddress(), IPAddressExtensions.Next(orderedList[i].EndAddress())))
				{
					// The merged span takes the start of the earlier range and the later of the
					// two ends.
					orderedList[i] = new IPSpan(orderedList[i].StartAddress(), AddressComparison.GreaterThan(orderedList[i].EndAddress(), orderedList[i + 1].EndAddress()) ? orderedList[i].EndAddress() : orderedList[i + 1].EndAddress());
					// After the removal the while loop tests the new i+1, so one range can absorb
					// several followers before i advances. The first check in the condition stops
					// it when i becomes the last index.
					orderedList.RemoveAt(i + 1);
				}
			}

			// The returned list is in comparer order, and every merged entry is an IPSpan even if
			// it covers one address.
			return orderedList;
		}

		/// <summary>
		/// Returns an inclusive IP span range, represented by either an IPSpan or an IPSingle,
		/// from a string in the 127.0.0.1/24 format.
		/// For instance, 192.168.2.0/24 becomes an IPSpan with first address 192.168.2.0
		/// and last address 192.168.2.255, while 192.168.2.1/32 becomes an IPSingle with IP 192.168.2.1.
		/// </summary>
		public static IPRange Parse(string range)
		{
			if (range == null)
				throw new ArgumentNullException(nameof(range));

			// Only CIDR text is accepted here; the last slash splits the address from the prefix,
			// and any other shape falls through to the final throw.
			var range2 = range.AsSpan();

			int slashSeparatorIndex = range2.LastIndexOf('/');

			if (slashSeparatorIndex > -1 && byte.TryParse(range2.Slice(slashSeparatorIndex + 1), out byte netmask))
			{
				var startAddress = IpAddressConverter.ParseAddress(range.Substring(0, slashSeparatorIndex));

				if (startAddress == null)
					throw new ArgumentOutOfRangeException(nameof(range), range, "The provided range is not valid.");

				if (startAddress.AddressFamily == AddressFamily.InterNetworkV6)
				{
					// The family-specific limit is checked here so an out-of-range prefix reports
					// the whole range string as the bad argument.
					if (netmask > 128)
						throw new ArgumentOutOfRangeException(nameof(range), range, "The provided range is not valid.");

					return FromIpv6Prefix(startAddress, netmask);
				}
				else if (startAddress.AddressFamily == AddressFamily.InterNetwork)
				{
					if (netmask > 32)
						throw new ArgumentOutOfRangeException(nameof(range), range, "The provided range is not valid.");

					// FromPrefix repeats the null and family checks and then reaches
					// FromIpv4Prefix with the same netmask.
					return FromPrefix(startAddress, netmask);
				}
			}

			// Reached when there is no slash, the prefix is not a byte, or the address has neither
			// IP family.
			throw new ArgumentOutOfRangeException(nameof(range), range, "The provided range is not valid.");
		}

		/// <summary>
		/// Neither bound is checked for null here, and the result is always an IPSpan, even when
		/// first equals last. Returns null when either string does not parse or the first address
		/// is higher than the last.
		/// </summary>
		public static IPRange FromStrings(string first, string last)
		{
			var firstAddress = IpAddressConverter.ParseAddress(first);

			if (firstAddress == null)
				return null;

			var lastAddress = IpAddressConverter.ParseAddress(last);

			if (lastAddress == null)
				return null;

			if (AddressComparison.GreaterThan(firstAddress, lastAddress))
				return null;

			return new IPSpan(firstAddress, lastAddress);
		}

		/// <summary>
		/// Null means only that TryParse reported InvalidRange; any other outcome hands back the
		/// range it built.
		/// </summary>
		public static IPRange ParseOrNull(string range)
		{
			if (TryParse(range, out IPRange parsedRange) == ParseOutcome.InvalidRange)
				return null;

			return parsedRange;
		}

		/// <summary>
		/// Checks the formats in a fixed order: a dash means first-last, then a slash means CIDR,
		/// and otherwise the string must be one address. The outcome names the form found, and
		/// parsedRange stays null whenever InvalidRange is returned.
		/// </summary>
		public static ParseOutcome TryParse(string range, out IPRange parsedRange)
		{
			parsedRange = null;

			if (string.IsNullOrWhiteSpace(range))
				return ParseOutcome.InvalidRange;

			// The dash is looked for before the slash, so text holding both is handled as a dash
			// range and its halves must each parse as plain addresses.
			int dashSeparatorIndex = range.IndexOf('-');

			if (dashSeparatorIndex > -1)
			{
				var first = range.Substring(0, dashSeparatorIndex);

				if (range.Length == dashSeparatorIndex + 1)
					return ParseOutcome.InvalidRange;

				var last = range.Substring(dashSeparatorIndex + 1);

				if (string.IsNullOrWhiteSpace(first) || string.IsNullOrWhiteSpace(last))
					return ParseOutcome.InvalidRange;

				var firstAddress = IpAddressConverter.ParseAddress(first);
				var lastAddress = IpAddressConverter.ParseAddress(last);

				if (firstAddress == null || lastAddress == null)
					return ParseOutcome.InvalidRange;

				// Mixed families are rejected here; the ordering check below compares only
				// addresses of the same family.
				if (firstAddress.AddressFamily != lastAddress.AddressFamily)
					return ParseOutcome.InvalidRange;

				if (AddressComparison.GreaterThan(firstAddress, lastAddress))
					return ParseOutcome.InvalidRange;

				// A dash range is always stored as an IPSpan, even when both halves name the same
				// address.
				parsedRange = new IPSpan(firstAddress, lastAddress);
				return ParseOutcome.IPSpan;
			}

			int slashSeparatorIndex = range.IndexOf('/');

			if (slashSeparatorIndex > -1)
			{
				var first = range.Substring(0, slashSeparatorIndex);
				var last = range.Substring(slashSeparatorIndex + 1);

				if (string.IsNullOrWhiteSpace(first) || string.IsNullOrWhiteSpace(last))
					return ParseOutcome.InvalidRange;

				// Check netmask format
				byte netmask;
				// Only a numeric prefix is accepted; a dotted netmask after the slash fails
				// TryParse and is rejected below.
				if (byte.TryParse(last, out netmask))
				{
					// Netmask integer
					var startAddress = IpAddressConverter.ParseAddress(first);

					if (startAddress == null)
						return ParseOutcome.InvalidRange;

					if (startAddress.AddressFamily == AddressFamily.InterNetworkV6)
					{
						if (netmask > 128)
							return ParseOutcome.InvalidRange;

						parsedRange = FromIpv6Prefix(startAddress, netmask);
						return ParseOutcome.Cidr;
					}
					else if (startAddress.AddressFamily == AddressFamily.InterNetwork)
					{
						if (netmask > 32)
							return ParseOutcome.InvalidRange;

						parsedRange = FromPrefix(startAddress, netmask);
						return ParseOutcome.Cidr;
					}

					// The address parsed but is neither IPv4 nor IPv6.
					return ParseOutcome.InvalidRange;
				}

				// Do not accept IP netmasks
				return ParseOutcome.InvalidRange;
			}
			else
			{
				// With no dash or slash, the whole string must be one address.
				var ip = IpAddressConverter.ParseAddress(range);

				if (ip != null)
					if (ip.AddressFamily == AddressFamily.InterNetwork)
					{
						// IPv4 text with fewer than four dot-separated parts, such as "10.1", is
						// rejected even if ParseAddress accepted it.
						if (range.Split('.').Length < 4)
						{
							parsedRange = null;
							return ParseOutcome.InvalidRange;
						}

						parsedRange = new IPSingle(ip);
						return ParseOutcome.IPSingle;
					}
					else if (ip.AddressFamily == AddressFamily.InterNetworkV6)
					{
						parsedRange = new IPSingle(ip);
						return ParseOutcome.IPSingle;
					}
			}

			// Also reached when ParseAddress returns null for the plain-address case.
			return ParseOutcome.InvalidRange;
		}
		#endregion

		#region Inheritors' methods
		/// <summary>
		/// Returns a record indicating whether the provided address is included in the current IP range.
		/// </summary>
		public abstract bool ContainsAddress(IPAddress address);

		/// <summary>
		/// When overridden in a derived class, gets the starting address included in the IP range.
		/// For instance, the range "192.168.2.0/24" will have a first address of "192.168.2.0", and
		/// the range "192.168.2.50-192.168.2.255" will have a first address of "192.168.2.50".
		/// </summary>
		public abstract IPAddress StartAddress();

		/// <summary>
		/// When overridden in a derived class, gets the last address included in the IP range.
		/// For instance, the range "192.168.2.0/24" will have a last address of "192.168.2.255", and
		/// the range "192.168.2.50-192.168.2.255" will have a last address of "192.168.2.255".
		/// </summary>
		public abstract IPAddress EndAddress();

		/// <summary>
		/// Internal, so only code in this assembly can call it; each derived class supplies its own
		/// list.
		/// </summary>
		internal abstract IReadOnlyList<IPRange> GetRanges();

		/// <summary>
		/// Each derived range type defines how it is cut at the given address.
		/// </summary>
		public abstract IReadOnlyList<IPRange> SplitAt(IPAddress address);

		/// <summary>
		/// When overridden in a derived class, splits the current IP range by another range, resulting in a collection containing the addresses
		/// that exist in the current range, but not in the provided one. For instance, splitting 192.168.2.0/24 by 192.168.2.31/32
		/// will result in the following ranges: 192.168.2.0-192.168.2.30 and 192.168.2.32-192.168.2.255.
		/// </summary>
		public abstract IReadOnlyList<IPRange> Exclude(IPRange range);

		/// <summary>
		/// Derived classes can produce their blocks with CidrSplitter.SplitRange on their start and
		/// end addresses.
		/// </summary>
		public abstract IReadOnlyList<CidrBlock> ToCidrBlocks();

		/// <summary>
		/// Returns a value indicating whether the provided range overlaps the current range.
		/// </summary>
		public abstract bool Overlaps(IPRange range);

		public abstract bool HasAddress(IPAddress address);

		public abstract bool ContainsRange(IPRange other);

		/// <summary>
		/// FirstValue and LastValue give the numeric forms of the bounds as BigInteger, so IPv4 and
		/// IPv6 bounds share one type.
		/// </summary>
		public abstract BigInteger FirstValue();

		public abstract BigInteger LastValue();

		/// <summary>
		/// Returns the total amount of IPs available in the IP range.
		/// </summary>
		public abstract BigInteger AddressCount();

		/// <summary>
		/// The comparison and equality members are abstract so each derived type decides them. The
		/// == and &lt; operators above do not call them directly.
		/// </summary>
		public abstract int CompareTo(IPRange other);

		public abstract int CompareTo(object obj);

		public abstract bool Equals(IPRange x);

		public abstract override int GetHashCode();

		public abstract override bool Equals(object other);
		#endregion

		/// <summary>
		/// Cuts an inclusive interval into CIDR blocks greedily. At each step it picks the largest
		/// block that starts exactly at the current address, is aligned to it, and does not run
		/// past the end; it records that block and then moves the start to the address after it.
		/// IPv4 uses 64-bit arithmetic and IPv6 uses BigInteger.
		/// </summary>
		internal static class CidrSplitter
		{
			/// <summary>
			/// Entry n has the top n of 32 bits set: 0, 2147483648 (/1), and so on up to 4294967295
			/// (/32). The splitting loops index it by prefix - 1.
			/// </summary>
			private static uint[] ipv4Masks = new uint[]
			{
				0u, 2147483648u, 3221225472u, 3758096384u, 4026531840u, 4160749568u, 4227858432u, 4261412864u,
				4278190080u, 4286578688u, 4290772992u, 4292870144u, 4293918720u, 4294443008u, 4294705152u, 4294836224u,
				4294901760u, 4294934528u, 4294950912u, 4294959104u, 4294963200u, 4294965248u, 4294966272u, 4294966784u,
				4294967040u, 4294967168u, 4294967232u, 4294967264u, 4294967280u, 4294967288u, 4294967292u, 4294967294u,
				4294967295u
			};

			/// <summary>
			/// Parsed once as hexadecimal BigInteger values when the class is first used, and
			/// indexed by prefix - 1 in SplitIPv6, just as ipv4Masks is in the IPv4 loops.
			/// </summary>
			private static BigInteger[] ipv6Masks = new[]
			{
				StringTable.GetPropertyName(-1584594275), StringTable.GetPropertyName(-1584594315), StringTable.GetPropertyName(-1584594387), StringTable.GetPropertyName(-1584594427),
				StringTable.GetPropertyName(-1584593411), StringTable.GetPropertyName(-1584593451), StringTable.GetPropertyName(-1584593523), StringTable.GetPropertyName(-1584593563),
				StringTable.GetPropertyName(-1584593571), StringTable.GetPropertyName(-1584593611), StringTable.GetPropertyName(-1584593683), StringTable.GetPropertyName(-1584593723),
				StringTable.GetPropertyName(-1584593731), StringTable.GetPropertyName(-1584593771), StringTable.GetPropertyName(-1584593843), StringTable.GetPropertyName(-1584593883),
				StringTable.GetPropertyName(-1584593891), StringTable.GetPropertyName(-1584592907), StringTable.GetPropertyName(-1584592979), StringTable.GetPropertyName(-1584593019),
				StringTable.GetPropertyName(-1584593027), StringTable.GetPropertyName(-1584593067), StringTable.GetPropertyName(-1584593139), StringTable.GetPropertyName(-1584593179),
				StringTable.GetPropertyName(-1584593187), StringTable.GetPropertyName(-1584593227), StringTable.GetPropertyName(-1584593299), StringTable.GetPropertyName(-1584593339),
				StringTable.GetPropertyName(-1584593347), StringTable.GetPropertyName(-1584593387), StringTable.GetPropertyName(-1584563763), StringTable.GetPropertyName(-1584563803),
				StringTable.GetPropertyName(-1584563811), StringTable.GetPropertyName(-1584563851), StringTable.GetPropertyName(-1584563923), StringTable.GetPropertyName(-1584563963),
				StringTable.GetPropertyName(-1584563971), StringTable.GetPropertyName(-1584564011), StringTable.GetPropertyName(-1584564083), StringTable.GetPropertyName(-1584564123),
				StringTable.GetPropertyName(-1584564131), StringTable.GetPropertyName(-1584564171), StringTable.GetPropertyName(-1584563219), StringTable.GetPropertyName(-1584563259),
				StringTable.GetPropertyName(-1584563267), StringTable.GetPropertyName(-1584563307), StringTable.GetPropertyName(-1584563379), StringTable.GetPropertyName(-1584563419),
				StringTable.GetPropertyName(-1584563427), StringTable.GetPropertyName(-1584563467), StringTable.GetPropertyName(-1584563539), StringTable.GetPropertyName(-1584563579),
				StringTable.GetPropertyName(-1584563587), StringTable.GetPropertyName(-1584563627), StringTable.GetPropertyName(-1584563699), StringTable.GetPropertyName(-1584562715),
				StringTable.GetPropertyName(-1584562723), StringTable.GetPropertyName(-1584562763), StringTable.GetPropertyName(-1584562835), StringTable.GetPropertyName(-1584562875),
				StringTable.GetPropertyName(-1584562883), StringTable.GetPropertyName(-1584562923), StringTable.GetPropertyName(-1584562995), StringTable.GetPropertyName(-1584563035),
				StringTable.GetPropertyName(-1584563043), StringTable.GetPropertyName(-1584563083), StringTable.GetPropertyName(-1584563155), StringTable.GetPropertyName(-1584563195),
				StringTable.GetPropertyName(-1584562179), StringTable.GetPropertyName(-1584562219), StringTable.GetPropertyName(-1584562291), StringTable.GetPropertyName(-1584562331),
				StringTable.GetPropertyName(-1584562339), StringTable.GetPropertyName(-1584562379), StringTable.GetPropertyName(-1584562451), StringTable.GetPropertyName(-1584562491),
				StringTable.GetPropertyName(-1584562499), StringTable.GetPropertyName(-1584562539), StringTable.GetPropertyName(-1584562611), StringTable.GetPropertyName(-1584562651),
				StringTable.GetPropertyName(-1584562659), StringTable.GetPropertyName(-1584565771), StringTable.GetPropertyName(-1584565843), StringTable.GetPropertyName(-1584565883),
				StringTable.GetPropertyName(-1584565891), StringTable.GetPropertyName(-1584565931), StringTable.GetPropertyName(-1584566003), StringTable.GetPropertyName(-1584566043),
				StringTable.GetPropertyName(-1584566051), StringTable.GetPropertyName(-1584566091), StringTable.GetPropertyName(-1584566163), StringTable.GetPropertyName(-1584566203),
				StringTable.GetPropertyName(-1584566211), StringTable.GetPropertyName(-1584566251), StringTable.GetPropertyName(-1584565299), StringTable.GetPropertyName(-1584565339),
				StringTable.GetPropertyName(-1584565347), StringTable.GetPropertyName(-1584565387), StringTable.GetPropertyName(-1584565459), StringTable.GetPropertyName(-1584565499),
				StringTable.GetPropertyName(-1584565507), StringTable.GetPropertyName(-1584565547), StringTable.GetPropertyName(-1584565619), StringTable.GetPropertyName(-1584565659),
				StringTable.GetPropertyName(-1584565667), StringTable.GetPropertyName(-1584565707), StringTable.GetPropertyName(-1584564755), StringTable.GetPropertyName(-1584564795),
				StringTable.GetPropertyName(-1584564803), StringTable.GetPropertyName(-1584564843), StringTable.GetPropertyName(-1584564915), StringTable.GetPropertyName(-1584564955),
				StringTable.GetPropertyName(-1584564963), StringTable.GetPropertyName(-1584565003), StringTable.GetPropertyName(-1584565075), StringTable.GetPropertyName(-1584565115),
				StringTable.GetPropertyName(-1584565123), StringTable.GetPropertyName(-1584565163), StringTable.GetPropertyName(-1584565235), StringTable.GetPropertyName(-1584564251),
				StringTable.GetPropertyName(-1584564259), StringTable.GetPropertyName(-1584564299), StringTable.GetPropertyName(-1584564371), StringTable.GetPropertyName(-1584564411),
				StringTable.GetPropertyName(-1584564419), StringTable.GetPropertyName(-1584564459), StringTable.GetPropertyName(-1584564531), StringTable.GetPropertyName(-1584564571),
				StringTable.GetPropertyName(-1584564579)
			}.Select(x => BigInteger.Parse(x, NumberStyles.HexNumber)).ToArray();

			/// <summary>
			/// Null, non-IP or mixed-family bounds throw before any splitting. The order of the
			/// bounds is not checked: when first is above last, the loops below never run and an
			/// empty list comes back.
			/// </summary>
			public static IReadOnlyList<CidrBlock> SplitRange(IPAddress first, IPAddress last)
			{
				if (first == null)
					throw new ArgumentNullException(StringTable.GetPropertyName(-1584564619));

				if (last == null)
					throw new ArgumentNullException(StringTable.GetPropertyName(-1584564658));

				IPAddressValidation.EnsureIpv4OrIpv6(first, StringTable.GetPropertyName(-1584564669));
				IPAddressValidation.EnsureIpv4OrIpv6(last, StringTable.GetPropertyName(-1584564690));

				if (first.AddressFamily != last.AddressFamily)
					throw new ArgumentOutOfRangeException(StringTable.GetPropertyName(-1584564677), StringTable.GetPropertyName(-1584564724));

				if (first.AddressFamily == AddressFamily.InterNetworkV6)
					return SplitIPv6(first, last);

				return SplitIPv4(first, last);
			}

			private static IReadOnlyList<CidrBlock> SplitIPv4(IPAddress first, IPAddress last)
			{
				ulong start = IPAddressExtensions.ToUInt32Value(first);
				ulong end = IPAddressExtensions.ToUInt32Value(last);
				var blocks = new List<CidrBlock>();

				while (end >= start)
				{
					byte prefix = 32;

					// The loop lowers the prefix while start still equals itself masked to one bit
					// shorter, and stops at the shortest prefix for which start is a block
					// boundary. For a start ending in .32, the /26 mask drops the 32 bit, so the
					// loop stops at 27; start 0 runs down to prefix 0.
					for (; prefix > 0; prefix--)
					{
						ulong mask = ipv4Masks[prefix - 1];
						if ((start & mask) != start)
							break;
					}

					// floor(log2(count)) is the size in bits of the largest power-of-two block
					// that fits in the remaining addresses. Example: 224 remaining gives log2 ≈
					// 7.81, floor 7, minPrefix 25.
					double bits = Math.Log(end - start + 1) / Math.Log(2d);
					byte minPrefix = (byte)(32d - Math.Floor(bits));

					// The final prefix must be both aligned and small enough in size, so the
					// larger of the two prefix lengths wins.
					if (prefix < minPrefix)
						prefix = minPrefix;

					var address = IPAddressExtensions.FromUInt32((uint)start);
					blocks.Add(new CidrBlock(address, prefix));
					// Powers of two up to 2^32 are exact in a double, so the step is the exact
					// block size. For the whole IPv4 space (prefix 0) it is 2^32, which ends the
					// loop.
					start += (ulong)Math.Pow(2d, 32 - prefix);
				}

				return blocks;
			}

			/// <summary>
			/// Same greedy steps as SplitIPv4, on 128-bit values held in BigInteger so nothing
			/// overflows past the top address.
			/// </summary>
			private static IReadOnlyList<CidrBlock> SplitIPv6(IPAddress first, IPAddress last)
			{
				BigInteger start = IPAddressExtensions.AddressToBigInteger(first);
				BigInteger end = IPAddressExtensions.AddressToBigInteger(last);
				var blocks = new List<CidrBlock>();

				while (end >= start)
				{
					byte prefix = 128;

					for (; prefix > 0; prefix--)
					{
						BigInteger mask = ipv6Masks[prefix - 1];
						if ((start & mask) != start)
							break;
					}

					// BigInteger.Log gives the natural log of the remaining count, and dividing by
					// ln 2 turns it into bits. Because the result is a double, the loop below
					// corrects minPrefix against the exact count.
					double bits = BigInteger.Log(end - start + BigInteger.One) / Math.Log(2d);
					byte minPrefix = (byte)(128d - Math.Floor(bits));
					// minPrefix is raised until a block of 2^(128 - minPrefix) addresses fits in
					// the remaining count, so a log that rounds up cannot produce a block that
					// overruns end.
					while (BigInteger.Pow(2, 128 - minPrefix) > end - start + BigInteger.One)
						minPrefix++;

					if (prefix < minPrefix)
						prefix = minPrefix;

					var address = IPAddressExtensions.FromBigInteger(start);
					blocks.Add(new CidrBlock(address, prefix));
					// The step is the exact block size; after a block ending at the top address,
					// start goes past end and the loop stops.
					start += BigInteger.Pow(2, 128 - prefix);
				}

				return blocks;
			}

			/// <summary>
			/// Same greedy split as SplitIPv4, but on raw uint bounds. Each block's start and
			/// prefix go to factory, so callers can build their own result type without IPAddress
			/// objects.
			/// </summary>
			public static List<T> SplitIPv4With<T>(uint first, uint last, Func<uint, byte, T> factory)
			{
				// Widened to ulong for the same wrap-around reason as in SplitIPv4.
				ulong start = first;
				ulong end = last;
				var result = new List<T>();

				while (end >= start)
				{
					byte prefix = 32;

					for (; prefix > 0; prefix--)
					{
						ulong mask = ipv4Masks[prefix - 1];
						if ((start & mask) != start)
							break;
					}

					double bits = Math.Log(end - start + 1) / Math.Log(2d);
					byte minPrefix = (byte)(32d - Math.Floor(bits));

					if (prefix < minPrefix)
						prefix = minPrefix;

					// The factory gets the block start narrowed back to uint, which is in range
					// because a block is only added while start ≤ end.
					result.Add(factory((uint)start, prefix));
					start += (ulong)Math.Pow(2d, 32 - prefix);
				}

				return result;
			}
		}
	}
}
