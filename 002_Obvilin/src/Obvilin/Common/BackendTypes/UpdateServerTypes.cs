/*
 * Reseller lookup result: it derives from Result, so it also carries CurrentVersion, and pairs an
 * array of reseller entries with the suspected country code.
 */
namespace Obvilin.Common.BackendTypes {
	using Newtonsoft.Json;

	[MarkerAttribute]
	public class ResellerInfoResult_v1 : Result {
		public ResellerInfo_v1[] Resellers { get; set; }
		public string SuspectedCountryCode { get; set; }
	}

	[MarkerAttribute]
	public class ResellerInfo_v1 {
		[JsonProperty]
		public string ResellerCode { get; set; }
		[JsonProperty]
		public string ResellerName { get; set; }
		[JsonProperty]
		public string ResellerLink { get; set; }
		[JsonProperty]
		public string ResellerCountry { get; set; }
	}

}
