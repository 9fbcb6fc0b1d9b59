using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;

using Obvilin.Shared;
using Obvilin.Shared.Wpf;
using Obvilin.ClientCommon.WPF;

namespace Obvilin.Client.Wpf
{
    public partial class AboutWindow : Window
    {
        // constructor
        public AboutWindow()
        {            
            InitializeComponent();

            // Set Obvilin program icon.
            this.SetObvilinIcon();
        }

        /// <summary>
        /// Holds SetInfo's own copy of the contributors, which is shuffled and then framed with the
        /// join-us and many-more entries.
        /// </summary>
        List<string> _contributors;
        int _copyrightStartYear;

        /// <summary>
        /// Puts a newline after every item, including the last one, so empty input gives an empty
        /// string.
        /// </summary>
        private static string ToAboutString(IEnumerable<string> input)
        {
            StringBuilder sb = new StringBuilder();
            foreach (string item in input)
            {
                sb.Append(item);
                sb.Append(Environment.NewLine);
            }
            return sb.ToString();
        }

        public void SetInfo(List<string> contributors, int copyrightStartYear)
        {
            // ToList copies the list, so the later shuffle, Add and Insert leave the caller's list
            // untouched.
            _contributors = contributors.ToList();
            _copyrightStartYear = copyrightStartYear;

            int currentYear = DateTime.Now.Year;

            System.Reflection.Assembly assembly = System.Reflection.Assembly.GetExecutingAssembly();
            System.Reflection.AssemblyName assemblyName = assembly.GetName();

            this.labelName.Content = Branding.ProductName;
            this.Title = Obvilin.Client.Wpf.Resources.CommonStrings.ClientAboutWindowTitle;
            this.labelVersion.Content = Obvilin.Client.Wpf.Resources.CommonStrings.Version + assemblyName.Version;

            // shuffle the contributors into a randomized order
            Random r = new Random();
            // Each element gets one random sort key, so the order changes every time the dialog is
            // filled.
            _contributors = _contributors.OrderBy(x => r.Next()).ToList();


            // add the "and many more" notice
            _contributors.Add(Obvilin.Client.Wpf.Resources.CommonStrings.AndManyMore);
            // add "we'd love you to join this list"
            _contributors.Insert(0, Obvilin.Client.Wpf.Resources.CommonStrings.JoinUs);

            string credits = string.Empty;

            // If the start year equals the current year, a single year is shown; otherwise it
            // shows "start–current". Underscores become non-breaking spaces so the label cannot
            // wrap at them.
            this.labelCopyright.Content = (
                    Obvilin.Client.Wpf.Resources.CommonStrings.Copyright + " " +
                    (currentYear == _copyrightStartYear ? currentYear.ToString() : _copyrightStartYear + "–" + currentYear) +
                    " " + Shared.Branding.CompanyName + Obvilin.Client.Wpf.Resources.CommonStrings.AllRightsReserved
                ).Replace('_', '\xa0');

            credits += ToAboutString(_contributors).Replace('_', '\xa0');

            // add last modified information if present
            DateTime buildDate = Program.ExpirationDateTime;

            // DateTime.MaxValue marks the absence of a date, and then the last-modified line is
            // left out.
            if (buildDate != DateTime.MaxValue)
            {
                credits += Environment.NewLine + Environment.NewLine +
                    Obvilin.Client.Wpf.Resources.CommonStrings.LastModified +
                    buildDate.ToString(Obvilin.Client.Wpf.Resources.CommonStrings.TimestampFormatString);
            }

            this.labelCredits.Text = credits;
        }
        
        private void buttonVisit_Click(object sender, RoutedEventArgs e)
        {
            // Windows 2003 mode opens the legacy publisher address instead of the normal one.
            if (Obvilin.Common.WindowsVersion.RunsWindows2003Mode == false)
                System.Diagnostics.Process.Start(Shared.Branding.PublisherUrl);
            else
                System.Diagnostics.Process.Start(Shared.Branding.PublisherUrlLegacy);
        }

        private void buttonOK_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void buttonAcknowledgements_Click(object sender, RoutedEventArgs e)
        {
            // Sets the HTML file and header on the shared presenter before ShowInfo, so both
            // values are in place when it displays.
            var infoPresenter = InfoPresenter.Instance;
            infoPresenter.MainTextHTMLFileName = "Acknowledgements.html";
            infoPresenter.HeaderText = Obvilin.Client.Wpf.Resources.CommonStrings.ClientAboutWindowTitle;            
            infoPresenter.ShowInfo(700);            
        }
        
    }
}
