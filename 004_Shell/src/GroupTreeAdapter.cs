/*
 * Tells a tree list box how to expand and fill the license group tree, where the group list is the
 * root and group rows are the inner nodes. Expansion of group rows is remembered as string keys in
 * a settings-held set, so it lasts beyond the control. Children come from each node's sorted view.
 */
using System;
using System.Collections;
using ActiproSoftware.Windows.Controls.Grids;

public sealed class GroupTreeAdapter : TreeListBoxItemAdapter
{
    private readonly Obvilin.Console.Common.SimpleSettings expansionState;

    internal GroupTreeAdapter(Obvilin.Console.Common.SimpleSettings expansionState)
    {
        this.expansionState = expansionState;
    }

    public override bool CanHaveChildren(TreeListBox a, object b)
    {
        return b is LicenseGroupList || b is EntryRowViewModel;
    }

    /// <summary>
    /// A row with a group ID gets a prefix plus that GUID as its key; every row without a group ID
    /// shares one fixed key, so those rows expand and collapse together.
    /// </summary>
    private static string GetExpansionKey(Guid? groupId)
    {
        if (groupId is Guid guid)
        {
            return $"{StringTable.Lookup(-274402112)}{guid}";
        }

        return StringTable.Lookup(-274402086);
    }

    public override bool GetIsExpanded(TreeListBox a, object b)
    {
        if (b is LicenseGroupList)
        {
            // The root list always shows as open, and its state is never stored.
            return true;
        }

        if (b is EntryRowViewModel guidNode)
        {
            return this.expansionState.UIExpandedLicenseGroupIDs.Contains(GroupTreeAdapter.GetExpansionKey(guidNode.GroupID));
        }

        return false;
    }

    public override void SetIsExpanded(TreeListBox a, object b, bool c)
    {
        if (b is EntryRowViewModel guidNode)
        {
            string key = GroupTreeAdapter.GetExpansionKey(guidNode.GroupID);

            if (c)
            {
                // Add returns the updated set, which is then written back to the setting.
                this.expansionState.UIExpandedLicenseGroupIDs = this.expansionState.UIExpandedLicenseGroupIDs.Add(key);
            }
            else
            {
                this.expansionState.UIExpandedLicenseGroupIDs = this.expansionState.UIExpandedLicenseGroupIDs.Remove(key);
            }
        }
    }

    public override IEnumerable GetChildren(TreeListBox a, object b)
    {
        if (b is LicenseGroupList licenseGroupList)
        {
            return licenseGroupList.SortedGroupView.GetCollection();
        }

        if (b is EntryRowViewModel guidNode)
        {
            return guidNode.SortedView.GetCollection();
        }
        // Anything other than the root list or a group row reports no children.
        return null;
    }
}
