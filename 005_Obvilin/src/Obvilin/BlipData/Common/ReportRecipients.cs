/*
 * Holds six strings, each set once by the constructor, and compares instances by all six values.
 */
namespace Obvilin.BlipData.Common
{
	using System;
	using System.CodeDom.Compiler;
	using System.Collections.Generic;
	using System.Diagnostics.CodeAnalysis;

    public class ReportRecipients : ShapeBase, IEquatable<ReportRecipients>
    {
		public ReportRecipients(string licenseInfo, string startStopInfo, string blockAdd, string blockRemove, string dailyReport, string weeklyReport)
		{
			LicenseInfo = licenseInfo;
			StartStopInfo = startStopInfo;
			BlockAdd = blockAdd;
			BlockRemove = blockRemove;
			DailyReport = dailyReport;
			WeeklyReport = weeklyReport;
		}

		public string LicenseInfo { get; }

		public string StartStopInfo { get; }

		public string BlockAdd { get; }

		public string BlockRemove { get; }

		public string DailyReport { get; }

		public string WeeklyReport { get; }
		
		internal static string ShapeName
		{
			get { return "ReportRecipients"; }
		}

		/// <summary>
		/// Yields the six property names in the same order as the constructor parameters.
		/// </summary>
		internal static IEnumerable<string> EnumerateSubItems()
		{
			yield return "LicenseInfo";
			yield return "StartStopInfo";
			yield return "BlockAdd";
			yield return "BlockRemove";
			yield return "DailyReport";
			yield return "WeeklyReport";
		}

		public override bool Equals(object obj)
        {
			// A null argument or any object of another type fails the as-cast, giving false before
			// the typed overload runs.
			var o = obj as ReportRecipients;

			if (o == null)
				return false;

			return Equals(o);
        }

		public bool Equals(ReportRecipients other)
		{
			// String == compares contents ordinally and counts two nulls as equal; the chain stops
			// at the first mismatch, so ("a", null, ...) against ("a", "b", ...) fails on
			// StartStopInfo.
			return this.LicenseInfo == other.LicenseInfo
				&& this.StartStopInfo == other.StartStopInfo
				&& this.BlockAdd == other.BlockAdd
				&& this.BlockRemove == other.BlockRemove
				&& this.DailyReport == other.DailyReport
				&& this.WeeklyReport == other.WeeklyReport;
		}

		/// <summary>
		/// Every property is null, so any two blank slates compare equal.
		/// </summary>
		public static ReportRecipients CreateBlankSlate()
		{
			return new ReportRecipients(
				default(string),
				default(string),
				default(string),
				default(string),
				default(string),
				default(string));
		}

		public static bool operator ==(ReportRecipients a, ReportRecipients b)
		{
			// Object casts make these reference null checks rather than calls back into this
			// operator.
			if ((object)a == null && (object)b == null)
				return true;

			if ((object)a == null || (object)b == null)
				return false;

			return a.Equals(b);
		}

		public static bool operator !=(ReportRecipients a, ReportRecipients b)
		{
			return !(a == b);
		}
	}
}
