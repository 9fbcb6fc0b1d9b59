using System.Windows.Controls;

namespace Shell
{
    /// <summary>
    /// A panel control that takes the context menu its descriptor builds (ComponentDescriptor).
    /// </summary>
    public class ContextMenuHost : UserControl
    {
        public void AttachContextMenu(ContextMenu menu)
        {
            ContextMenu = menu;
        }
    }
}
