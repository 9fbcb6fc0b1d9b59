// Stand-in for Actipro's HorizontalListBox (not the maker's code), written from the callers in this repo.
using System.Windows;
using System.Windows.Controls;

namespace ActiproSoftware.Windows.Controls
{
    /// <summary>A ListBox whose items are laid out in one row.</summary>
    public class HorizontalListBox : ListBox
    {
        static HorizontalListBox()
        {
            var panel = new FrameworkElementFactory(typeof(StackPanel));
            panel.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
            ItemsPanelProperty.OverrideMetadata(typeof(HorizontalListBox), new FrameworkPropertyMetadata(new ItemsPanelTemplate(panel)));
        }
    }
}
