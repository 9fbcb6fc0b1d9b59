/*
 * Tracks documents in a docking site by string key, keeping one document pair per key. OpenWindow
 * either reuses an open window or builds a new one through a factory the caller supplies. A window
 * can close in two ways: by key through CloseDocumentWindow, or by the dock site's WindowsClosing
 * event. Either way the content is torn down if it is an ICriteriaView, the entry is removed, and
 * a garbage collection is forced.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using ActiproSoftware.Windows.Controls.Docking;

internal sealed class DockWindowManager<TDockingWindow> : WindowManagerBase<TDockingWindow>
    where TDockingWindow : FrameworkElement
{
    private readonly DockSite dockSite;
    private readonly Dictionary<string, DocumentPair<TDockingWindow>> dockingWindowComponentList = new();

    public DockWindowManager(DockSite dockSite)
    {
        this.dockSite = dockSite;
        this.dockSite.WindowsClosing += (_, e) =>
        {
            // Inverts the map so each closing window can be traced back to its key; ToDictionary
            // throws if two keys hold the same document window.
            var dictionary = this.dockingWindowComponentList.ToDictionary(i => i.Value.GetDocumentWindow(), i => i.Key);
            foreach (var window in e.Windows)
            {
                if (window is DocumentWindow documentWindow && dictionary.TryGetValue(documentWindow, out var key))
                {
                    // Teardown has to run before the removal, because TearDown finds the component
                    // through the map.
                    this.TearDown(key);
                    _ = this.dockingWindowComponentList.Remove(key);
                    _ = this.dockSite.DocumentWindows.Remove(documentWindow);
                }
            }

            this.Collect();
        };
    }

    private void TearDown(string key)
    {
        if (this.dockingWindowComponentList.TryGetValue(key, out var component)
            && component.GetElement() is ICriteriaView tearDownable)
        {
            tearDownable.TearDown();
        }
    }

    [return: System.Diagnostics.CodeAnalysis.MaybeNull]
    public DocumentPair<TDockingWindow> GetDockingWindowComponent(string key)
    {
        return this.dockingWindowComponentList.TryGetValue(key, out var component)
             ? component
             : null;
    }

    public void OpenWindow(string key, Func<DockSite, DocumentPair<TDockingWindow>> createDockingWindowComponent)
    {
        // If the key already exists, its window is only selected and the factory is not called.
        if (this.dockingWindowComponentList.TryGetValue(key, out var component))
        {
            component.GetDocumentWindow().IsSelected = true;
        }
        else
        {
            var dockingWindowComponent = createDockingWindowComponent(this.dockSite);
            this.dockingWindowComponentList[key] = dockingWindowComponent;

            dockingWindowComponent.GetDocumentWindow().Open();
            dockingWindowComponent.GetDocumentWindow().Activate(focusContents: false);
        }
    }

    public void CloseDocumentWindow(string key)
    {
        // For a key that is not in the map, both this step and the close do nothing, and only the
        // collection runs.
        this.TearDown(key);

        if (this.dockingWindowComponentList.TryGetValue(key, out var component))
        {
            component.GetDocumentWindow().Close();
            _ = this.dockingWindowComponentList.Remove(key);
        }

        this.Collect();
    }

    private void Collect() => GC.Collect();
}
