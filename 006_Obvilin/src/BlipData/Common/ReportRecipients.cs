/*
 * Holds six recipient strings as an immutable value with member-wise equality, a fixed shape name,
 * an ordered list of its property names and a factory for an all-null instance. Nothing is
 * validated: any field may be null, and a null field compares equal only to another null.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;

namespace Obvilin.BlipData.Common
{
	public class ReportRecipients : Service.Shared.IBlipDataShape, IEquatable<ReportRecipients>
	{
		public string LicenseInfo { get; }
		public string StartStopInfo { get; }
		public string BlockAdd { get; }
		public string BlockRemove { get; }
		public string DailyReport { get; }
		public string WeeklyReport { get; }

		internal static string ShapeName => "ReportRecipients";
		/// <summary>
		/// Yields the property names in declaration order; nameof keeps each entry in step with a
		/// rename, but a new property must be added here by hand.
		/// </summary>
		internal static IEnumerable<string> EnumerateSubItems()
		{
			yield return nameof(LicenseInfo);
			yield return nameof(StartStopInfo);
			yield return nameof(BlockAdd);
			yield return nameof(BlockRemove);
			yield return nameof(DailyReport);
			yield return nameof(WeeklyReport);
		}
		public override bool Equals(object obj) => obj is ReportRecipients item && this.Equals(item);
		/// <summary>
		/// Two nulls are equal, and a null left side is never passed to Equals, so comparing
		/// against null cannot throw.
		/// </summary>
		public static bool operator ==(ReportRecipients a, ReportRecipients b) => (a is null) ? (b is null) : a.Equals(b);
		public static bool operator !=(ReportRecipients a, ReportRecipients b) => !(a == b);
		public bool Equals(ReportRecipients other) =>
			!(other is null) &&
			this.LicenseInfo == other.LicenseInfo &&
			this.StartStopInfo == other.StartStopInfo &&
			this.BlockAdd == other.BlockAdd &&
			this.BlockRemove == other.BlockRemove &&
			this.DailyReport == other.DailyReport &&
			this.WeeklyReport == other.WeeklyReport;
		/// <summary>
		/// Every field is null, so two blank slates compare equal to each other.
		/// </summary>
		public static ReportRecipients CreateBlankSlate() =>
			new ReportRecipients(licenseInfo: null, startStopInfo: null, blockAdd: null, blockRemove: null, dailyReport: null, weeklyReport: null);
		public ReportRecipients(string licenseInfo, string startStopInfo, string blockAdd, string blockRemove, string dailyReport, string weeklyReport)
		{
			this.LicenseInfo = licenseInfo;
			this.StartStopInfo = startStopInfo;
			this.BlockAdd = blockAdd;
			this.BlockRemove = blockRemove;
			this.DailyReport = dailyReport;
			this.WeeklyReport = weeklyReport;
		}
	}
}
