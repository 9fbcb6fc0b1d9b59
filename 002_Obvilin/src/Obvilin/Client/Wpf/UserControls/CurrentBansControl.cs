using System.Linq;
using System.Windows.Forms;

namespace Obvilin.Client.Wpf.UserControls
{
    /// <summary>
    /// The attack control page's inner Windows Forms control: the current bans, one line each, kept up to date from
    /// the universe's ban instructions. SetUniverse hands it the universe, SetSettingsWindow the settings window that
    /// hosts the page.
    /// </summary>
    internal class CurrentBansControl : UserControl
    {
        private readonly ListBox _bans = new ListBox { Dock = DockStyle.Fill, IntegralHeight = false };
        private Universe _universe;
        private SettingsWindow _settingsWindow;

        public CurrentBansControl()
        {
            Controls.Add(_bans);
        }

        internal void SetUniverse(Universe universe)
        {
            _universe = universe;
            _universe.FirewallInstructions.BanInstructionsChanged += ShowBans;
            ShowBans(_universe.FirewallInstructions.BanInstructions);
        }

        internal void SetSettingsWindow(SettingsWindow settingsWindow)
        {
            _settingsWindow = settingsWindow;
        }

        private void ShowBans(BanInstruction[] instructions)
        {
            var lines = (instructions ?? new BanInstruction[0]).Select(b => (object)b.GetDescription()).ToArray();
            if (InvokeRequired)
            {
                BeginInvoke(new MethodInvoker(() => ShowLines(lines)));
                return;
            }
            ShowLines(lines);
        }

        private void ShowLines(object[] lines)
        {
            _bans.Items.Clear();
            _bans.Items.AddRange(lines);
        }
    }
}
