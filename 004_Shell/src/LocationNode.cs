using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;

/// <summary>
/// Tree node for a country grouping; its checked state and counts are derived from every
/// LeafItem leaf beneath it, at any depth.
/// </summary>
public sealed class LocationNode : TreeItemBase
{
    private string categoryName;
    private TreeItemBase[] children;
    private int CheckedDescendantCount;
    private int DescendantCount;
    private bool? isChecked;
    private readonly CountryGrouping anyOfOrAllOfNested;
    private string _SuccessfulLogins;
    private string _FailedLogins;
    public static readonly ImageSource PlaceholderFlag = new DrawingImage();

    public LocationNode(string CategoryName, CountryGrouping anyOfOrAllOfNested, TreeItemBase[] Children)
    {
        this.categoryName = CategoryName;
        this.children = Children;
        this.anyOfOrAllOfNested = anyOfOrAllOfNested;
        // Subscribes to every leaf in the whole subtree, not just direct children, so a change at
        // any depth recounts this node.
        RegisterAllNotifyPropertyChangedOfChildren(this.children);
        // Must run after children are set; it computes the initial tri-state from the leaves.
        UpdateCheckedDescendantCount();
    }

    public LocationNode(ContinentInfo Country) : this(Country.Name, ConvertFromLocationGroup(Country.GetScope()), ConvertToChecklistItemCollectionViewModel(Country))
    {
    }

    public string CategoryName => categoryName;

    public override string FullName => categoryName;

    public ImageSource Flag => PlaceholderFlag;

    public TreeItemBase[] Children => children;

    /// <summary>
    /// Setting true or false pushes the value to every leaf; null leaves the leaves unchanged.
    /// </summary>
    public bool? IsChecked
    {
        get
        {
            return isChecked;
        }
        set
        {
            // Stored directly; leaf change events then recompute it through
            // UpdateCheckedDescendantCount.
            isChecked = value;
            if (isChecked == true)
            {
                SetAllChildrenChecked(true);
            }
            else if (isChecked == false)
            {
                SetAllChildrenChecked(false);
            }
        }
    }

    private void SetAllChildrenChecked(bool value)
    {
        List<LeafItem> descendants = new List<LeafItem>();
        AddDescendants(children, descendants);
        foreach (LeafItem item in descendants)
        {
            item.IsChecked = value;
        }
    }

    /// <summary>
    /// Collects only leaves; nested LocationNode objects are walked but never added.
    /// </summary>
    private void AddDescendants(TreeItemBase[] children, List<LeafItem> descendants)
    {
        foreach (TreeItemBase checklistItem in children)
        {
            if (checklistItem is LeafItem item)
            {
                descendants.Add(item);
            }
            if (checklistItem is LocationNode categoryItem)
            {
                AddDescendants(categoryItem.Children, descendants);
            }
        }
    }

    public string CheckedCount => CheckedDescendantCount.ToString();
    public Visibility CheckedCountVisibility => CheckedDescendantCount == 0 ? Visibility.Collapsed : Visibility.Visible;

    public string StatusBlobToolTip
    {
        get
        {
            switch (CheckedDescendantCount)
            {
                case 1:
                    return StringTable.Lookup(-274388655);
                case 0:
                    return null;
                default:
                    return string.Format(StringTable.Lookup(-274388724), CheckedDescendantCount);
            }
        }
    }

    /// <summary>
    /// A group holds either countries or subgroups; countries win when it has both, and having
    /// neither throws.
    /// </summary>
    private static TreeItemBase[] ConvertToChecklistItemCollectionViewModel(ContinentInfo country)
    {
        if (country.HasCountries())
        {
            return country.Countries.Select(countryInfo => (TreeItemBase)new LeafItem(countryInfo)).ToArray();
        }
        else if (country.HasSubGroups())
        {
            return country.GetSubGroups().Select(subGroup => (TreeItemBase)new LocationNode(subGroup)).ToArray();
        }
        else
        {
            throw new ArgumentException(StringTable.Lookup(-274388624), StringTable.Lookup(-274388169));
        }
    }

    private static CountryGrouping ConvertFromLocationGroup(GeoScope value)
    {
        switch (value)
        {
            case GeoScope.World:
                return CountryGrouping.World;
            case GeoScope.Continent:
                return CountryGrouping.Continent;
            case GeoScope.ContinentSubGroup:
                return CountryGrouping.SubGroup;
            default: throw new ArgumentOutOfRangeException(StringTable.Lookup(-274388164), value, null);
        }
    }

    /// <summary>
    /// Dispatches one level only; recursion happens inside childCollectionAction.
    /// </summary>
    private void ForEachChildOrDescendantRecursionStarter(IEnumerable<TreeItemBase> children, Action<LeafItem> childAction, Action<LocationNode> childCollectionAction)
    {
        foreach (TreeItemBase checklistItem in children)
        {
            if (checklistItem is LeafItem item)
            {
                childAction(item);
            }
            if (checklistItem is LocationNode categoryItem)
            {
                childCollectionAction(categoryItem);
            }
        }
    }

    public override string DepthID => anyOfOrAllOfNested.ToString();

    public override bool IsSelfOrAnyChildrenSelected => CheckedDescendantCount > 0;

    internal override void VisitChildren(Action<LeafItem> a) => ForEachLeaf(a);

    public void ForEachLeaf(Action<LeafItem> childAction)
    {
        Action<LeafItem> childActionInner = childAction;
        ForEachChildOrDescendantRecursionStarter(children, childAction, categoryItem => categoryItem.ForEachLeaf(childActionInner));
    }

    private void RegisterAllNotifyPropertyChangedOfChildren(IEnumerable<TreeItemBase> children)
    {
        ForEachChildOrDescendantRecursionStarter(children, childItem => childItem.PropertyChanged += ChildItem_PropertyChanged, categoryItem => RegisterAllNotifyPropertyChangedOfChildren(categoryItem.Children));
    }

    /// <summary>
    /// Tri-state rule: with 3 of 5 leaves checked the result is null, with 5 of 5 true, and with 0
    /// of 5 or no leaves false.
    /// </summary>
    private void UpdateCheckedDescendantCount()
    {
        int checkedCount = CountCheckedDescendantsOrChildren(children, childItem => childItem.IsChecked);
        int allCheckableCount = CountCheckedDescendantsOrChildren(children, childItem => true);
        DescendantCount = allCheckableCount;
        CheckedDescendantCount = checkedCount;
        if (DescendantCount == 0)
        {
            // An empty subtree counts as unchecked instead of all-checked.
            isChecked = false;
        }
        else if (CheckedDescendantCount == DescendantCount)
        {
            isChecked = true;
        }
        else if (CheckedDescendantCount == 0)
        {
            isChecked = false;
        }
        else
        {
            // The field is set directly so leaves are not overwritten by the indeterminate state.
            isChecked = null;
        }
        OnPropertyChanged(StringTable.Lookup(-274397234));
        OnPropertyChanged(StringTable.Lookup(-274388573));
        OnPropertyChanged(StringTable.Lookup(-274388528));
    }

    private int CountCheckedDescendantsOrChildren(IEnumerable<TreeItemBase> children, Predicate<LeafItem> predicate)
    {
        int count = 0;
        // Each leaf is tested once; nested counts are added on top.
        ForEachChildOrDescendantRecursionStarter(children, childItem =>
        {
            if (predicate(childItem))
            {
                count++;
            }
        }, categoryItem => count += CountCheckedDescendantsOrChildren(categoryItem.Children, predicate));
        return count;
    }

    public CountryGrouping KeepWhenDepth => anyOfOrAllOfNested;
    public string Statistics => string.Empty;

    public string SuccessfulLogins
    {
        get
        {
            return _SuccessfulLogins;
        }
        set
        {
            _SuccessfulLogins = value;
            OnPropertyChanged(StringTable.Lookup(-274388508));
        }
    }

    public string FailedLogins
    {
        get
        {
            return _FailedLogins;
        }
        set
        {
            _FailedLogins = value;
            OnPropertyChanged(StringTable.Lookup(-274388963));
        }
    }

    private void ChildItem_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        UpdateCheckedDescendantCount();
    }
}
