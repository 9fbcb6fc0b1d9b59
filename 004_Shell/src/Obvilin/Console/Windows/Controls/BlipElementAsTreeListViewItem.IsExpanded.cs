namespace Obvilin.Console.Windows.Controls
{
    internal abstract partial class BlipElementAsTreeListViewItem
    {
        /// <summary>
        /// Whether the row shows its kids; group rows start open (GroupTreeItem).
        /// </summary>
        public bool IsExpanded { get; set; }
    }
}
