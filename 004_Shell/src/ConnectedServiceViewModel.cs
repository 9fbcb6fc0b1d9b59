using ReactiveUI;

namespace Obvilin.Console.Windows.Controls
{
    /// <summary>
    /// The view model of a connected service's view (ConnectedServiceView); the view uses none of
    /// its members yet.
    /// </summary>
    public sealed class ConnectedServiceViewModel : ReactiveObject
    {
    }
}
