/*
 * Details of one computer reachable through the remote-status service, used as the element type of
 * the Computers arrays in the GetClients and Register results. It bundles identity, Windows
 * version facts, the client version, an address string, certificate data and nested license
 * information. Every member is a plain get/set property that Newtonsoft.Json reads and writes
 * under its own name, and none of them is validated here.
 */
using Newtonsoft.Json;
using System;

namespace Obvilin.Common.BackendTypes
{
	public class RemoteStatusAvailableComputer_v1
	{
		public RemoteStatusAvailableComputer_v1() { }

		private Guid _RemoteStatusComputerID;
		[JsonProperty]
		public Guid RemoteStatusComputerID
		{
			get { return this._RemoteStatusComputerID; }
			set { this._RemoteStatusComputerID = value; }
		}

		private string _ComputerName;
		[JsonProperty]
		public string ComputerName
		{
			get { return this._ComputerName; }
			set { this._ComputerName = value; }
		}

		private string _WindowsVersion;
		[JsonProperty]
		public string WindowsVersion
		{
			get { return this._WindowsVersion; }
			set { this._WindowsVersion = value; }
		}

		/// <summary>
		/// A bool defaults to false when the JSON omits it, so a missing member cannot be told
		/// apart from a non-server version.
		/// </summary>
		private bool _WindowsVersionIsServer;
		[JsonProperty]
		public bool WindowsVersionIsServer
		{
			get { return this._WindowsVersionIsServer; }
			set { this._WindowsVersionIsServer = value; }
		}

		/// <summary>
		/// Also defaults to false when absent, like WindowsVersionIsServer.
		/// </summary>
		private bool _WindowsVersionIs64Bit;
		[JsonProperty]
		public bool WindowsVersionIs64Bit
		{
			get { return this._WindowsVersionIs64Bit; }
			set { this._WindowsVersionIs64Bit = value; }
		}

		private string _ClientVersion;
		[JsonProperty]
		public string ClientVersion
		{
			get { return this._ClientVersion; }
			set { this._ClientVersion = value; }
		}

		/// <summary>
		/// Stored as a string, not as a parsed address, so any format the backend sends passes
		/// through unchanged.
		/// </summary>
		private string _IPAddress;
		[JsonProperty]
		public string IPAddress
		{
			get { return this._IPAddress; }
			set { this._IPAddress = value; }
		}

		private string _CertificatePublicKey;
		[JsonProperty]
		public string CertificatePublicKey
		{
			get { return this._CertificatePublicKey; }
			set { this._CertificatePublicKey = value; }
		}

		private string _CertificateThumbprint;
		[JsonProperty]
		public string CertificateThumbprint
		{
			get { return this._CertificateThumbprint; }
			set { this._CertificateThumbprint = value; }
		}

		/// <summary>
		/// Nested object deserialized with its own type. It is null if the JSON has no LicenseInfo
		/// member.
		/// </summary>
		private RemoteStatusAvailableComputerLicenseInfo_v1 _LicenseInfo;
		[JsonProperty]
		public RemoteStatusAvailableComputerLicenseInfo_v1 LicenseInfo
		{
			get { return this._LicenseInfo; }
			set { this._LicenseInfo = value; }
		}
	}
}
