using System.Windows;

namespace Shell
{
    /// <summary>
    /// Gives a document tab its header content from the tab's key and title; null keeps the plain title.
    /// </summary>
    public interface ITabHeaderResolver
    {
        UIElement? CreateView(DocumentTabHeaderView.CombinedTabInfo info);
    }
}
