// Stand-in for Actipro's data filtering types (not the maker's code), written from the callers in this repo.
using ActiproSoftware.Windows.Controls.Grids;

namespace ActiproSoftware.Windows.Data.Filtering
{
    /// <summary>
    /// A string filter over an item's search text. When the context is a <see cref="TreeListBox"/>
    /// with an item adapter, the text is the adapter's <see cref="TreeListBoxItemAdapter.GetSearchText"/>;
    /// otherwise it is the item's ToString().
    /// </summary>
    public class DataFilter : StringFilterBase
    {
        public override DataFilterResult Filter(object item, object context)
        {
            if (!IsEnabled || string.IsNullOrEmpty(Value))
                return DataFilterResult.Included;

            string? text = context is TreeListBox tree && tree.ItemAdapter != null
                ? tree.ItemAdapter.GetSearchText(tree, item)
                : item?.ToString();

            return FilterByString(text, Value) ? DataFilterResult.Included : DataFilterResult.Excluded;
        }
    }
}
