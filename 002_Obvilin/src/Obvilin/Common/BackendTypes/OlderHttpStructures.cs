/*
 * Base shapes for older HTTP JSON results. Every Result carries a CurrentVersion string.
 * ResultWithStatus<TStatus> adds a ResultStatus of a type chosen by the subclass.
 * SuspectedCountryResult_v1 extends Result directly, so it has a version but no status.
 */
namespace Obvilin.Common.BackendTypes {
	#region JSON related types

	[MarkerAttribute]
	public abstract class Result {
		private string currentVersion;

		public string CurrentVersion { get { return this.currentVersion; } set { this.currentVersion = value; } }
	}

	[MarkerAttribute]
	public abstract class ResultWithStatus<TStatus> : Result {
		private TStatus resultStatus;

		public TStatus ResultStatus { get { return this.resultStatus; } set { this.resultStatus = value; } }
	}

	[MarkerAttribute]
	public class SuspectedCountryResult_v1 : Result {
		private string externalIP;
		private string suspectedCountryCode;
		private string suspectedStateCode;

		public string ExternalIP { get { return this.externalIP; } set { this.externalIP = value; } }
		public string SuspectedCountryCode { get { return this.suspectedCountryCode; } set { this.suspectedCountryCode = value; } }
		public string SuspectedStateCode { get { return this.suspectedStateCode; } set { this.suspectedStateCode = value; } }
	}

	#endregion
}
