/*
 * Parses a target string into either an IP address or a DNS-style hostname and renders it for use
 * in a URL. Parsing tries an IP address first, then a hostname of up to 255 characters, then
 * treats "-" as localhost, and returns null for anything else.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;

namespace Obvilin.Console.Common
{
	class ObvilinServiceTarget
	{
		public static ObvilinServiceTarget Localhost { get; } = new ObvilinServiceTarget("localhost");

		/// <summary>
		/// Each dot-separated label has 1 to 63 characters, starts with a letter or digit and may
		/// contain hyphens; one trailing dot is allowed, so "host." matches.
		/// </summary>
		private static readonly Regex _hostnameRegex = new Regex(@"^(?<segment1>[a-zA-Z0-9][a-zA-Z0-9-]{0,62})(?<segmentn>\.[a-zA-Z0-9][a-zA-Z0-9-]{0,62})*\.?$", RegexOptions.Compiled | RegexOptions.CultureInvariant);

		private readonly IPAddress _parsedAsIP;

		private readonly string _parsedAsHostname;

		public static ObvilinServiceTarget TryParse(string target)
		{
			if (IPAddress.TryParse(target, out var asIpAddress))
			{
				return new ObvilinServiceTarget(asIpAddress);
			}
			if (target.Length <= 255)
			{
				var match = _hostnameRegex.Match(target);
				if (match.Success)
				{
					return new ObvilinServiceTarget(match.Value);
				}
			}
			// "-" cannot match the hostname pattern, because a label must start with a letter or
			// digit, so it only reaches this check.
			if (target == "-")
			{
				return Localhost;
			}
			return null;
		}

		public bool IsIP => _parsedAsIP != null;

		public bool IsHostname => _parsedAsHostname != null;

		public static string FormatIPv6AddressForURLHostnameInclusion(IPAddress ip)
		{
			// Remove adapter info, like Windows sometimes wants to include
			if (ip.ScopeId != 0)
			{
				// Drops the %scope suffix; for example, fe80::1%12 becomes fe80::1.
				return ip.ToString().Split('%')[0];
			}

			return ip.ToString();
		}

		public string AsURLHostnamePortion
		{
			get
			{
				if (_parsedAsIP != null)
				{
					// IPv4 addresses are used as they are; any other family is bracketed, for
					// example [fe80::1].
					return (_parsedAsIP.AddressFamily == AddressFamily.InterNetwork)
						? _parsedAsIP.ToString()
						: "[" + FormatIPv6AddressForURLHostnameInclusion(_parsedAsIP) + "]";
				}
				return _parsedAsHostname;
			}
		}

		public IPAddress IPAddress => _parsedAsIP ?? throw new InvalidOperationException("IP address not available for hostname");

		public string Hostname => _parsedAsHostname ?? throw new InvalidOperationException("Hostname not available for IP address");

		private ObvilinServiceTarget(string hostname)
		{
			_parsedAsHostname = hostname;
		}

		private ObvilinServiceTarget(IPAddress ipAddress)
		{
			_parsedAsIP = ipAddress;
		}
	}
}
