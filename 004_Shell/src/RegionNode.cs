using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;

/// <summary>
/// A region in the country selector's tree: a continent or a group of countries in one. It is
/// kept as a node when the tree's depth is at least KeepWhenDepth; otherwise its children are
/// lifted into its parent.
/// </summary>
public sealed class RegionNode : TreeItemBase
{
    private static Brush? categoryBrush;

    private readonly string categoryName;
    private readonly ProvisionMode keepWhenDepth;
    private readonly TreeItemBase[] children;

    public RegionNode(string categoryName, ProvisionMode keepWhenDepth, TreeItemBase[] children)
    {
        this.categoryName = categoryName;
        this.keepWhenDepth = keepWhenDepth;
        this.children = children;
    }

    /// <summary>
    /// A group holds either countries or subgroups; countries win when it has both.
    /// </summary>
    public RegionNode(ContinentInfo region)
        : this(region.Name, GetKeepWhenDepth(region.GetScope()), region.HasCountries()
            ? region.Countries.Select(c => (TreeItemBase)new LeafItem(c)).ToArray()
            : region.GetSubGroups().Select(g => (TreeItemBase)new RegionNode(g)).ToArray())
    {
    }

    public string CategoryName => categoryName;

    public ProvisionMode KeepWhenDepth => keepWhenDepth;

    public TreeItemBase[] Children => children;

    public override string FullName => categoryName;

    public override string DepthID => keepWhenDepth.ToString();

    public override bool IsSelfOrAnyChildrenSelected => children.Any(c => c.IsSelfOrAnyChildrenSelected);

    /// <summary>
    /// The theme's highlight brush behind a region's row, looked up once per theme.
    /// </summary>
    public Brush? CategoryBrush => categoryBrush ??= Application.Current?.TryFindResource("HighlightBrush") as Brush;

    /// <summary>
    /// Drops the looked-up brush after a theme change; Refresh then shows the new one.
    /// </summary>
    public static void ResetBrushes()
    {
        categoryBrush = null;
    }

    public override void Refresh()
    {
        OnPropertyChanged(nameof(CategoryBrush));
        foreach (TreeItemBase child in children)
        {
            child.Refresh();
        }
    }

    internal override void VisitChildren(Action<LeafItem> a)
    {
        foreach (TreeItemBase child in children)
        {
            child.VisitChildren(a);
        }
    }

    /// <summary>
    /// Continents stay from one level on, their subgroups only with two levels; the root always
    /// stays.
    /// </summary>
    private static ProvisionMode GetKeepWhenDepth(GeoScope scope)
    {
        switch (scope)
        {
            case GeoScope.Continent:
                return ProvisionMode.OneLevel;
            case GeoScope.ContinentSubGroup:
                return ProvisionMode.TwoLevels;
            default:
                return ProvisionMode.Flat;
        }
    }
}
