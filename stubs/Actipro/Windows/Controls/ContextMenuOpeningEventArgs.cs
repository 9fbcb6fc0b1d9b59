// Stand-in for Actipro's ContextMenuOpeningEventArgs (not the maker's code), written from the callers in this repo.
using System;
using System.Windows.Controls;

namespace ActiproSoftware.Windows.Controls
{
    /// <summary>Data for an event raised just before a menu opens, while handlers may still change it.</summary>
    public class ContextMenuOpeningEventArgs : EventArgs
    {
        public ContextMenuOpeningEventArgs(ContextMenu menu, object? source)
        {
            Menu = menu;
            Source = source;
        }

        /// <summary>The menu about to open.</summary>
        public ContextMenu Menu { get; }

        /// <summary>The object the menu opens for (for the window system menu, the Window).</summary>
        public object? Source { get; }
    }
}
