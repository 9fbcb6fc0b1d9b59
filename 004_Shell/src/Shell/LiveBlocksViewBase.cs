using ReactiveUI;
using Obvilin.Console.Windows.Controls;

namespace Shell
{
    /// <summary>
    /// Non-generic base of the live blocks view, so its XAML can name it.
    /// </summary>
    public class LiveBlocksViewBase : ReactiveUserControl<LiveBlocksViewModel>
    {
    }
}
