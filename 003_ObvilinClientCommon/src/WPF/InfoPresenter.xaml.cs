/*
 * InfoPresenter is one shared window that shows a header plus either plain text or a local HTML
 * page. LiveRuleViewModel turns a ban instruction into display values and a formatted line of
 * text. Callers take InfoPresenter.Instance, set HeaderText and then either MainText or
 * MainTextHTMLFileName, and call ShowInfo. LiveRuleViewModel reads a static link handler, which
 * SetIPLinkHandler must set before IPControl is read.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Shapes;
using Obvilin.ClientCommon.Core;
using Obvilin.ProviderInterface;
using Obvilin.Shared.Wpf;
using Obvilin.Client.Wpf;


namespace Obvilin.ClientCommon.WPF
{
    /// <summary>
    /// Interaction logic for InfoPresenter.xaml
    /// </summary>
    public partial class InfoPresenter : Window
    {
        #region Singleton definition
        private static InfoPresenter _instance = null;
        public static InfoPresenter Instance
        {
            get
            {
                // IsLoaded stays false until the window is shown and again after it closes. So
                // each read of Instance in that state builds a new window, and callers must keep
                // one reference from setting the texts through ShowInfo.
                if (_instance == null || _instance.IsLoaded == false)
                {
                    _instance = new InfoPresenter();
                }
                return _instance;
            }
        }
        
        private InfoPresenter()
        {
            InitializeComponent();
            // Set the proper icon
            this.SetObvilinIcon();
        }
        #endregion

        #region Public access to headerText and mainText to be set from other class(es)
        private string _headerText = String.Empty;
        public string HeaderText
        {
            get { return _headerText; }
            set { _headerText = value; }
        }

        private string _mainText = String.Empty;
        public string MainText
        {
            get { return _mainText; }
            // Setting MainText clears the HTML file name, and setting the file name clears
            // MainText, so only the most recent of the two is used.
            set
            {
                _mainText = value;
                _mainTextHTMLFileName = null;
            }
        }

        private string _mainTextHTMLFileName;

        public string MainTextHTMLFileName {
            get { return _mainTextHTMLFileName; }
            set { _mainTextHTMLFileName = value;
            _mainText = null;
            }
        }

        private string _footerText = "OK";

        /// <summary>
        /// Method allowing the inquiry window to get information about the message to be displayed. Processes instruction and displays window
        /// </summary>
        public void ShowInfo( int width = 0 )
        {
            // Set correct windoow title
            Title = "Obvilin Client: " + HeaderText;
            // Set texts
            txtBlockHeader.Text = HeaderText;


            // Plain text is checked first. If both sources are blank or whitespace, neither text
            // nor visibility changes, and whatever the window last showed stays.
            if ( !String.IsNullOrWhiteSpace(MainText) ) {
                txtBlockMain.Text = MainText;
                webContents.Visibility = Visibility.Collapsed;
                scrollPlainContents.Visibility = Visibility.Visible;
            } else if (!String.IsNullOrWhiteSpace(MainTextHTMLFileName)) {
                //Determine the full path to the HHTP contents file:
                string exeFolder = System.IO.Path.GetDirectoryName(GetType().Assembly.Location);
                // The file name is resolved against the folder holding this assembly. If the name
                // is an absolute path, Path.Combine returns that path unchanged.
                string htmpPageLocation = System.IO.Path.Combine(exeFolder, MainTextHTMLFileName);
                //navigate the web browser control to the file
                this.webContents.Navigate(new Uri(htmpPageLocation));

                webContents.Visibility = Visibility.Visible;
                scrollPlainContents.Visibility = Visibility.Collapsed;
        }

            // An already loaded window may be minimized, so it is restored to Normal and activated
            // instead of being shown again.
            if (_instance.IsLoaded == true)
            {
                _instance.WindowState = WindowState.Normal;
                _instance.Activate();
            }
            else
            {
                _instance.Show();
            }
            // The width is applied only when it exceeds MinWidth. With the default of 0, the
            // window keeps its width from the XAML.
            if (width > this.MinWidth) {
                this.Width = width;
            }
        }
        #endregion


        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            _instance.Close();
        }

        private void WebContents_OnNavigating(object sender, System.Windows.Navigation.NavigatingCancelEventArgs e)
        {
            // Mailto and http links are cancelled in the embedded browser and handed to
            // WebCoreHelpers.TryOpen. Links with any other scheme load inside the control.
            if (e.Uri.Scheme == "mailto" ||
                e.Uri.Scheme == "http")
            {
                e.Cancel = true;
                WebCoreHelpers.TryOpen(e.Uri.ToString());
            }
        }

    }




    public class LiveRuleViewModel
    {
        /// <summary>
        /// This field is static, so one handler is shared by every view model. Until
        /// SetIPLinkHandler runs, controls get a null handler.
        /// </summary>
        private static IIPLinkHandler _ipLinkHandler;

        public LiveRuleViewModel(RadarModels.RBanInstruction banInstruction)
        {
            IPRange = banInstruction.FilteredIPRange;
            IPAddresses = IPRange.ToString();
            // The end time is converted to local time so that the "HH:mm" suffix shows the user's
            // clock.
            Until = banInstruction.EndDateUTC.ToLocalTime();
            Reportable = banInstruction.Reportable;
            // A ban can be pardoned if it is reportable or if any of its block conditions came
            // from the "(manual)" provider.
            CanBePardoned = Reportable || banInstruction.BlockConditions.Any(c => c.ProviderName == "(manual)");
            FromBlacklist = banInstruction.FromBlacklist;
            GlobalBlacklisted = banInstruction.BlockConditions.Any(c => c.ProviderName == "(remote)");
            RBanInstruction = banInstruction;
        }

        public string IPAddresses { get; set; }
        public IPRange IPRange { get; set; }
        public DateTime Until { get; set; }
        public bool Reportable { get; set; }
        public bool CanBePardoned { get; set; }
        public bool FromBlacklist { get; set; }

        public IPLinkControl IPControl {
            // Each read of this property builds a new control from the current IPRange and the
            // shared handler.
            get {
                return new IPLinkControl {
                    IPRange = IPRange,
                    IPLinkHandler = _ipLinkHandler
                };
            }
        }

        internal static void SetIPLinkHandler(IIPLinkHandler linkHandler) {
            _ipLinkHandler = linkHandler;
    }
        public RadarModels.RBanInstruction RBanInstruction { get; set; }
        public bool GlobalBlacklisted { get; set; }

        public TextBlock FormattedText => ToFormattedText();

        public TextBlock ToFormattedText()
        {
            var ipSpan = new Span();
            ipSpan.Inlines.Add(IPAddresses);
            // In manual mode the foreground and background use the same brush, which hides the
            // addresses while keeping their space in the line.
            if (ManualMode.CurrentIsManualModelValue.Value) {
                ipSpan.Background = ManualModeStyles.MaskBrush;
                ipSpan.Foreground = ManualModeStyles.MaskBrush;
            }

            var suffixsSpan = new Span();
            // For a ban that is not from a blacklist and ends at 14:30 local time, the suffix is "
            // (till 14:30)". A global blacklist entry gives " (banned by blacklist from the
            // Obvilin Blacklist service)".
            suffixsSpan.Inlines.Add(FromBlacklist ? " (banned by blacklist" + (GlobalBlacklisted ? " from the Obvilin Blacklist service" : string.Empty) + ")" :  " (till " + Until.ToString("HH:mm") + ")");

            var resultTextBlock = new TextBlock();
            resultTextBlock.Inlines.Add(ipSpan);
            resultTextBlock.Inlines.Add(suffixsSpan);
            return resultTextBlock;
        }

        public override string ToString()
        {
            // This builds the same text as ToFormattedText, without masking or styling.
            return IPAddresses + (FromBlacklist ? " (banned by blacklist" + (GlobalBlacklisted ? " from the Obvilin Blacklist service" : string.Empty) + ")" : " (till " + Until.ToString("HH:mm") + ")");
        }
    }
}
