// Stand-in for Actipro's data filtering types (not the maker's code), written from the callers in this repo.
using System;

namespace ActiproSoftware.Windows.Data.Filtering
{
    /// <summary>
    /// A filter that a tree control asks about each item. The tree passes itself as <c>context</c>;
    /// other callers may pass null.
    /// </summary>
    public interface IDataFilter
    {
        /// <summary>When false the tree ignores the filter.</summary>
        bool IsEnabled { get; set; }

        /// <summary>Raised when the filter's outcome may have changed, so the tree filters again.</summary>
        event EventHandler? FilterChanged;

        DataFilterResult Filter(object item, object? context);
    }
}
