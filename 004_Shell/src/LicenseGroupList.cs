/// <summary>
/// The grouped node list's root: its licence group rows, in the sort column's order.
/// </summary>
public sealed class LicenseGroupList
{
    internal LicenseGroupList(SortedCollection<EntryRowViewModel, ColumnKey> sortedGroupView)
    {
        SortedGroupView = sortedGroupView;
    }

    public SortedCollection<EntryRowViewModel, ColumnKey> SortedGroupView { get; }
}
