// Stand-in for Actipro's data filtering types (not the maker's code), written from the callers in this repo.
namespace ActiproSoftware.Windows.Data.Filtering
{
    /// <summary>How a string filter compares an item's text with its value.</summary>
    public enum StringFilterOperation
    {
        Contains,
    }
}
