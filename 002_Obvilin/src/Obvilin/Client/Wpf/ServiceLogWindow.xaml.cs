/*
 * A window that sets its icon when built and hands a Universe on to its embedded ucDebug1 control.
 */
using System.Windows;
using Obvilin.Client.Wpf.UserControls;
using Obvilin.Shared.Wpf;



namespace Obvilin.Client.Wpf
{
  public partial class ServiceLogWindow : Window
  {
    public ServiceLogWindow()
    {
      this.InitializeComponent();
      this.SetObvilinIcon();
    }


    public void SetUniverse(Universe universe)
    {
      this.ucDebug1.SetUniverse(universe);
    }
  }
}
