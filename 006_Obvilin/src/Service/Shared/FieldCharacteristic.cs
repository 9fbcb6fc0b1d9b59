/*
 * Byte-backed tags for what kind of value a field holds, from usernames to country codes.
 */
using Microsoft.Extensions.Logging;
using System.Xml.Serialization;

namespace Obvilin.Service.Shared
{
	public enum FieldCharacteristic : byte
	{
		Generic,
		Username,
		QualifiedUsername,
		WindowsDomain,
		WindowsHostname,
		DNSDomainName,
		URL,
		EmailAddress,
		IPAddress,
		ISO3166_1CountryCode
	}
}
