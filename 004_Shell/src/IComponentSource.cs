using System.Windows.Controls;

/// <summary>
/// A panel descriptor that also gives the panel's control its context menu (ComponentDescriptor).
/// </summary>
public interface IComponentSource
{
    void ApplyContextMenu(ContextMenu menu, Control control);
}
