/*
 * Declares JSON request and result contracts for the remote status management service, grouped by
 * operation: client registration, listing access clients, current versions, issuing and validating
 * relay tokens, and direct version endpoints. Request types (the Json suffix) carry the client's
 * product and version, and for registration and token issuance a license check. Result types pair
 * a PlainStatus with account and computer Guids and the operation's payload. Newtonsoft.Json names
 * each key after its property unless [JsonProperty] gives a name.
 */
namespace Obvilin.Common.BackendTypes {
	using Newtonsoft.Json;
	using System;

	#region Client_Register

	[MarkerAttribute]
	public class RemoteStatusClientRegisterJson_v1 {
		[JsonProperty]
		public LicenseCheckLicenseJson_v2 LicenseCheck    { get; set; }
		[JsonProperty]
		public RemoteStatusCertificateJson_v1 ClientCertificate { get; set; }
		[JsonProperty]
		public string ClientProduct { get; set; }
		[JsonProperty]
		public string ClientVersion { get; set; }
	}

	[MarkerAttribute]
	public class RemoteStatusClientRegisterResult_v1 {
		public PlainStatus ResultStatus { get; set; }
		[JsonProperty]
		public Guid RemoteStatusAccountID { get; set; }
		[JsonProperty]
		public Guid RemoteStatusComputerID { get; set; }
		[JsonProperty]
		public RemoteStatusAvailableAccessClient_v1[] AccessClients { get; set; }
	}

	#endregion

	#region Client_AvailableAccessClients

	[MarkerAttribute]
	public class RemoteStatusClientGetAccessClientsResult_v1 {
		public PlainStatus ResultStatus { get; set; }
		[JsonProperty]
		public Guid RemoteStatusAccountID { get; set; }
		[JsonProperty]
		public Guid RemoteStatusComputerID { get; set; }
		[JsonProperty]
		public RemoteStatusAvailableAccessClient_v1[] AccessClients { get; set; }
	}

	#endregion

	#region Client_CurrentVersions

	[MarkerAttribute]
	public class RemoteStatusGetCurrentVersionsJson_v1 {
		[JsonProperty]
		public string WindowsVersion { get; set; }
		[JsonProperty]
		public bool WindowsVersionIsServer { get; set; }
		[JsonProperty]
		public RemoteStatusMachineArchitecture MachineArchitecture { get; set; }
		[JsonProperty]
		public string ClientProduct { get; set; }
		[JsonProperty]
		public string ClientVersion { get; set; }
	}

	[MarkerAttribute]
	public class RemoteStatusGetCurrentVersionsResult_v1 {
		[JsonProperty]
		public PlainStatus ResultStatus { get; set; }
		[JsonProperty]
		public RemoteStatusAvailableVersion[] AvailableVersions { get; set; }
	}

	#endregion

	#region Client_IssueRelayToken

	[MarkerAttribute]
	public class RemoteStatusClientIssueRelayTokenJson_v1 {
		[JsonProperty]
		public LicenseCheckLicenseJson_v2 LicenseCheck { get; set; }
		[JsonProperty]
		public string ClientProduct { get; set; }
		[JsonProperty]
		public string ClientVersion { get; set; }
	}

	[MarkerAttribute]
	public class RemoteStatusClientIssueRelayTokenResult_v1 {
		public PlainStatus ResultStatus { get; set; }
		[JsonProperty]
		public Guid RemoteStatusAccountID { get; set; }
		[JsonProperty]
		public Guid RemoteStatusComputerID { get; set; }
		[JsonProperty]
		public string RelayToken { get; set; }
	}

	#endregion
	#region Client_ValidateRelayToken
	[MarkerAttribute]
	public class RemoteStatusValidateRelayTokenJson_v1 {
		/// <summary>
		/// The explicit name makes the JSON key relayToken with a lowercase first letter, while the
		/// other contracts in this file use the property name as written.
		/// </summary>
		[JsonProperty("relayToken")]
		public string RelayToken { get; set; }
	}
	#endregion
	#region CustomAPI_DirectVersionEndpoints
	[MarkerAttribute2]
	public class RemoteStatusDirectVersionEndpointsResult {
		/// <summary>
		/// Serialized under the lowercase key versions because the name is given explicitly.
		/// </summary>
		[JsonProperty("versions")]
		public string[] Versions { get; set; }
	}
	#endregion
}
