// Stand-in for Actipro's tree event data (not the maker's code), written from the callers in this repo.
using System.Windows;

namespace ActiproSoftware.Windows.Controls.Grids
{
    /// <summary>Data for an event about one item of a <see cref="TreeListBox"/>.</summary>
    public class TreeListBoxItemEventArgs : RoutedEventArgs
    {
        public TreeListBoxItemEventArgs(RoutedEvent routedEvent, object source, object item)
            : base(routedEvent, source)
        {
            Item = item;
        }

        public object Item { get; }

        /// <summary>Set to stop the control's own action (for the default action: expanding or collapsing the item).</summary>
        public bool Cancel { get; set; }
    }
}
