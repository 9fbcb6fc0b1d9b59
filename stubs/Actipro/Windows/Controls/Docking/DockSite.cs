// Stand-in for Actipro's DockSite (not the maker's code), written from the callers in this repo.
// Holds a Workspace whose TabbedMdiHost shows the open document windows as tabs. Floating and
// docked tool windows are not part of the stand-in; the float settings are only stored.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

namespace ActiproSoftware.Windows.Controls.Docking
{
    public class DockSite : ContentControl
    {
        public DockSite()
        {
            DocumentWindows = new ObservableCollection<DocumentWindow>();
        }

        /// <summary>Raised when the user closes document windows (the tab's close button), before they close.</summary>
        public event EventHandler<DockingWindowsEventArgs>? WindowsClosing;

        /// <summary>The document windows of this site, from creation until they are closed.</summary>
        public ObservableCollection<DocumentWindow> DocumentWindows { get; }

        /// <summary>When true, a newly opened document's tab goes first instead of last.</summary>
        public bool AreNewTabsInsertedBeforeExistingTabs { get; set; }

        /// <summary>Stored only; the stand-in cannot float windows.</summary>
        public bool CanDocumentWindowsFloat { get; set; }

        /// <summary>The first TabbedMdiHost in this site's logical tree.</summary>
        internal TabbedMdiHost? FindHost() => FindHost(this);

        internal void CloseByUser(DocumentWindow window)
        {
            if (!window.CanClose)
                return;
            WindowsClosing?.Invoke(this, new DockingWindowsEventArgs(new[] { window }));
            window.Close();
        }

        private static TabbedMdiHost? FindHost(DependencyObject parent)
        {
            foreach (var child in LogicalTreeHelper.GetChildren(parent))
            {
                if (child is TabbedMdiHost host)
                    return host;
                if (child is DependencyObject element && child is not DocumentWindow && FindHost(element) is TabbedMdiHost found)
                    return found;
            }
            return null;
        }
    }

    /// <summary>Data for events about several docking windows at once.</summary>
    public class DockingWindowsEventArgs : EventArgs
    {
        public DockingWindowsEventArgs(IReadOnlyList<DocumentWindow> windows)
        {
            Windows = windows;
        }

        public IReadOnlyList<DocumentWindow> Windows { get; }
    }

    /// <summary>The central area of a DockSite; its content is normally a TabbedMdiHost.</summary>
    public class Workspace : ContentControl
    {
    }
}
