/*
 * Holds one recipient string for each kind of mailed report as plain settable properties. The
 * settings constructor fills them from Core.Settings, and the parameterless one leaves all of them
 * null.
 */
using System;
using Obvilin.ClientCommon;

namespace Obvilin.Client.Wpf.UserControls
{
	public class ReportSettingsViewModel
	{
		public ReportSettingsViewModel()
		{

		}

		/// <summary>
		/// Values are copied once, so later changes to settings are not reflected here, and the
		/// properties raise no change notifications.
		/// </summary>
		public ReportSettingsViewModel(Core.Settings settings)
		{
			AddRuleMail = settings.SendAddRuleTo;
			RemoveRuleMail = settings.SendRemoveRuleTo;
			LicInfoMail = settings.SendLicenseInfoTo;
			StartStopMail = settings.SendStartStopTo;
			DailyMail = settings.SendDailyReportTo;
			WeeklyMail = settings.SendWeeklyReportTo;
		}

		public String AddRuleMail
		{
			get; set;
		}

		public String RemoveRuleMail
		{
			get; set;
		}

		public String LicInfoMail
		{
			get; set;
		}

		public String StartStopMail
		{
			get; set;
		}

		public String DailyMail
		{
			get; set;
		}

		public String WeeklyMail
		{
			get; set;
		}

	}
}
