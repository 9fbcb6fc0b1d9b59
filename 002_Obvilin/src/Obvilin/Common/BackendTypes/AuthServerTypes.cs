/*
 * ReportBlockResult_v2 inherits every member of ReportBlockResult_v1 and its PlainResult_v1 base,
 * adding only a geographic location, so a v2 result can be used wherever v1 is expected.
 */
namespace Obvilin.Common.BackendTypes {
	using MsgPack.Serialization;
	using Newtonsoft.Json;

	[MarkerAttribute]
	public class ReportBlockResult_v1 : PlainResult_v1 {
		/// <summary>
		/// The setter stores the given sequence reference as is, so a lazily evaluated enumerable
		/// is not evaluated until it is read.
		/// </summary>
		private System.Collections.Generic.IEnumerable<GlobalBlacklistInfoTransfer_v1> globalBlacklist;

		public System.Collections.Generic.IEnumerable<GlobalBlacklistInfoTransfer_v1> GlobalBlacklist {
			get { return this.globalBlacklist; }
			set { this.globalBlacklist = value; }
		}
	}

	[MarkerAttribute]
	public class ReportBlockResult_v2 : ReportBlockResult_v1 {
		private GeographicLocation_v1 geographicLocation;

		public GeographicLocation_v1 GeographicLocation {
			get { return this.geographicLocation; }
			set { this.geographicLocation = value; }
		}
	}

}
