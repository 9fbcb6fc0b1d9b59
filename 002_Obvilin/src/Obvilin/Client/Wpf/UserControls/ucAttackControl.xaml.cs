/*
 * Shows a Windows Forms CurrentBansControl inside this WPF settings page. SetUniverse builds the
 * inner control, hands it the universe and the settings window, and only then hosts it in
 * windowsFormsHost.
 */
using System.Windows;
using System.Windows.Controls;
using System.Xml.Serialization;
using System.Drawing;
using System.Windows.Forms;
using System.Management;

namespace Obvilin.Client.Wpf.UserControls
{
    public partial class ucAttackControl : SettingsControlWithUniverse
    {
        private Universe _universe;
        private CurrentBansControl _innerControl;

        public ucAttackControl()
        {
            this.InitializeComponent();
        }

        private void UserControl_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {

        }

        internal override void SetUniverse(Universe universe)
        {
            this._universe = universe;

            this._innerControl = new CurrentBansControl()
            {
                Font = new Font(lf.byz(1480552288), 8.25f)
            };

            this._innerControl.SetUniverse(this._universe);

            this._innerControl.SetSettingsWindow(this.SettingsWindow);

            // Setting Child again replaces any previously hosted control.
            this.windowsFormsHost.Child = this._innerControl;
        }
    }
}
