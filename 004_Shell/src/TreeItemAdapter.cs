using ActiproSoftware.Windows.Controls.Grids;

/// <summary>
/// The time zone list's tree list adapter: only the DetectorList root has children, its zones.
/// </summary>
public sealed class TreeItemAdapter : TreeListBoxItemAdapter
{
    public override System.Collections.IEnumerable? GetChildren(TreeListBox adaptedControl, object adaptedControlItemData)
    {
        return (adaptedControlItemData as DetectorList)?.Items;
    }

    public override bool CanHaveChildren(TreeListBox adaptedControl, object adaptedControlItemData)
    {
        return adaptedControlItemData is DetectorList;
    }
}
