// Stand-in for Actipro's CancelRoutedEventArgs (not the maker's code), written from the callers in this repo.
using System.Windows;

namespace ActiproSoftware.Windows
{
    /// <summary>Routed event data that a handler can use to cancel the action about to happen.</summary>
    public class CancelRoutedEventArgs : RoutedEventArgs
    {
        public CancelRoutedEventArgs(RoutedEvent routedEvent, object source)
            : base(routedEvent, source)
        {
        }

        public bool Cancel { get; set; }
    }
}
