/*
 * Forwards GeoIP country lookups, for one address or many, to the GeoCountryLookup of the given
 * Universe.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Obvilin.Client.Core {
	public class GeoIPClient {
		// give it a universe to use.
		public static Task<ClientCommon.GeoIPResult> Lookup(System.Net.IPAddress ipAddress, Universe universe) {
			return universe.GeoCountryLookup.Lookup(ipAddress);
		}

		public static Dictionary<System.Net.IPAddress, Task<ClientCommon.GeoIPResult>> Lookup(System.Net.IPAddress[] ipAddresses, Universe universe) {
			// Every lookup starts at once; duplicate addresses make ToDictionary throw.
			return ipAddresses.ToDictionary(addr => addr, addr => universe.GeoCountryLookup.Lookup(addr));
		}
	}
}
