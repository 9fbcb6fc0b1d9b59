using ReactiveUI;

namespace Obvilin.Console.Windows.Controls
{
    /// <summary>
    /// The view model of the IP activity view (IPActivityViewBase); no view uses a member of it
    /// yet.
    /// </summary>
    public sealed class IPActivityViewModel : ReactiveObject
    {
    }
}
