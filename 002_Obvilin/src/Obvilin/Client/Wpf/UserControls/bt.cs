using System.Linq;
using System.Windows.Forms;

namespace Obvilin.Client.Wpf.UserControls
{
    /// <summary>
    /// The attack control page's inner Windows Forms control: the current bans, one line each, kept up to date from
    /// the universe's ban instructions. adg hands it the universe, adf the settings window that hosts the page.
    /// </summary>
    internal class bt : UserControl
    {
        private readonly ListBox _bans = new ListBox { Dock = DockStyle.Fill, IntegralHeight = false };
        private Universe _universe;
        private SettingsWindow _settingsWindow;

        public bt()
        {
            Controls.Add(_bans);
        }

        internal void adg(Universe universe)
        {
            _universe = universe;
            _universe.FirewallInstructions.BanInstructionsChanged += ShowBans;
            ShowBans(_universe.FirewallInstructions.BanInstructions);
        }

        internal void adf(SettingsWindow settingsWindow)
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
