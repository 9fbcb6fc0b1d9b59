// Stand-in for Actipro's tree event data (not the maker's code), written from the callers in this repo.
using System.Windows;
using System.Windows.Controls;

namespace ActiproSoftware.Windows.Controls.Grids
{
    /// <summary>Data for an event about one column of a <see cref="TreeListView"/>.</summary>
    public class TreeListViewColumnEventArgs : RoutedEventArgs
    {
        public TreeListViewColumnEventArgs(RoutedEvent routedEvent, object source, TreeListViewColumn column)
            : base(routedEvent, source)
        {
            Column = column;
        }

        public TreeListViewColumn Column { get; }
    }

    /// <summary>Data for the event raised before the column header menu opens; handlers may change the menu.</summary>
    public class TreeListViewColumnMenuEventArgs : RoutedEventArgs
    {
        public TreeListViewColumnMenuEventArgs(RoutedEvent routedEvent, object source, ContextMenu menu)
            : base(routedEvent, source)
        {
            Menu = menu;
        }

        /// <summary>
        /// The menu: command entries, a Separator, then one checkable entry per column whose
        /// CanToggleVisibility is not false, in column order.
        /// </summary>
        public ContextMenu Menu { get; }
    }
}
