/*
 * Results extending PlainResult_v1. Authenticating adds a license key, account name and server
 * pairing token; verifying adds no members.
 */
using System;
using Newtonsoft.Json;

namespace Obvilin.Common
{
	public class ManagementAuthenticateRadarClientResult_v1 : PlainResult_v1
	{
		public Guid LicenseKey { get; set; }
		public string AccountName { get; set; }
		public Guid PairingServerToken { get; set; }
	}

	public class ManagementVerifyRadarClientTokenResult_v1 : PlainResult_v1
	{

	}
}
