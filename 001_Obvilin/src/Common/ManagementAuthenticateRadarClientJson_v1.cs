/*
 * Request payloads for Newtonsoft.Json, with no behaviour of their own. The authenticate payload
 * pairs a username and password with facts about the client machine and a computer pairing token.
 * The verify payload carries an account ID and both pairing tokens.
 */
using Newtonsoft.Json;

namespace Obvilin.Common
{
	public class ManagementAuthenticateRadarClientJson_v1
	{
		[JsonProperty]
		public string Username { get; set; }
		[JsonProperty]
		public string Password { get; set; }
		[JsonProperty]
		public string ComputerName { get; set; }
		[JsonProperty]
		public string WindowsVersion { get; set; }
		[JsonProperty]
		public bool WindowsVersionIsServer { get; set; }
		[JsonProperty]
		public bool WindowsVersionIs64Bit { get; set; }
		[JsonProperty]
		public string ClientVersion { get; set; }
		[JsonProperty]
		public string IPAddress { get; set; }
		[JsonProperty]
		public long DBSize { get; set; }
		[JsonProperty]
		public string PairingComputerToken { get; set; }
	}

	public class ManagementVerifyRadarClientTokenJson_v1
	{
		[JsonProperty]
		public string AccountID { get; set; }
		/// <summary>
		/// Held as a string here, whereas ManagementAuthenticateRadarClientResult_v1 declares
		/// PairingServerToken as a Guid.
		/// </summary>
		[JsonProperty]
		public string PairingServerToken { get; set; }
		[JsonProperty]
		public string PairingComputerToken { get; set; }
	}
}
