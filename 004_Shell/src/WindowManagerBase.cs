using System.Windows;

/// <summary>
/// A set of document windows kept one per string key.
/// </summary>
internal interface WindowManagerBase<TDockingWindow>
    where TDockingWindow : FrameworkElement
{
    DocumentPair<TDockingWindow> GetDockingWindowComponent(string key);
}
