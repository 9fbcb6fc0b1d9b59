using System;

/// <summary>
/// A country in the country pickers' trees, with its checked state.
/// </summary>
public sealed class LeafItem : TreeItemBase
{
    private readonly CountryInfo country;
    private bool isChecked;

    public LeafItem(CountryInfo country)
    {
        this.country = country;
    }

    /// <summary>
    /// A copy for a rebuilt tree: the same country, checked as the original.
    /// </summary>
    public LeafItem(LeafItem other)
    {
        this.country = other.country;
        this.isChecked = other.isChecked;
    }

    public string CountryCode => country.CountryCode;

    public override string FullName => country.CountryName;

    public override string DepthID => nameof(LeafItem);

    public override bool IsSelfOrAnyChildrenSelected => isChecked;

    public bool IsChecked
    {
        get
        {
            return isChecked;
        }
        set
        {
            if (isChecked == value)
            {
                return;
            }
            isChecked = value;
            OnPropertyChanged(nameof(IsChecked));
        }
    }

    internal override void VisitChildren(Action<LeafItem> a)
    {
        a(this);
    }
}
