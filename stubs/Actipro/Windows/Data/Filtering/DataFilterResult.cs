// Stand-in for Actipro's data filtering types (not the maker's code), written from the callers in this repo.
namespace ActiproSoftware.Windows.Data.Filtering
{
    /// <summary>What a filter decides for one item of a tree.</summary>
    public enum DataFilterResult
    {
        /// <summary>The item is shown; its children are filtered on their own.</summary>
        Included,

        /// <summary>The item does not match; it is still shown when one of its descendants is shown.</summary>
        Excluded,

        /// <summary>The item and all of its descendants are hidden.</summary>
        ExcludedWithDescendants,

        /// <summary>The item is shown only when one of its descendants is shown.</summary>
        IncludedByDescendants,

        /// <summary>Older name: neither allowed nor blocked, i.e. shown only through a shown descendant.</summary>
        Undetermined = IncludedByDescendants,

        /// <summary>Older name: the item and its descendants are hidden.</summary>
        Block = ExcludedWithDescendants,

        /// <summary>Older name: the item is shown and its children are filtered on their own.</summary>
        AllowAndDescend = Included,
    }
}
