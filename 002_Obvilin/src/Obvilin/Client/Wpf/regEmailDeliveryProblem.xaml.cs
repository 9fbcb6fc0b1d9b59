using System.Windows;
using Obvilin.Common.BackendTypes;

namespace Obvilin.Client.Wpf
{
	/// <summary>
	/// Shows the backend's report on mail it could not deliver to the address given at registration.
	/// </summary>
	public partial class regEmailDeliveryProblem : Window
	{
		public regEmailDeliveryProblem()
		{
			InitializeComponent();
			this.SetObvilinIcon();
		}

		public void SetReport(EmailDeliveryProblemsReport_v1 report)
		{
			labelGenerated.Content = report == null ? string.Empty
				: "Report of " + report.ReportGeneratedUtc.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss");
		}

		private void buttonOK_Click(object sender, RoutedEventArgs e)
		{
			Close();
		}
	}
}
