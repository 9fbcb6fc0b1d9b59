using Obvilin.Console.Windows.Controls;
using ReactiveUI;

namespace Shell
{
    /// <summary>
    /// The base of views over the console's current upgrades.
    /// </summary>
    public abstract class UpgradeStatusPanelBase : ReactiveUserControl<CurrentUpgradeStatusViewModel>
    {
    }
}
