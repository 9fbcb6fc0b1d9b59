/*
 * Gives rows whose item is an EntryRowViewModel a style looked up in application resources, and
 * falls back to the default style for other items or when the lookup fails.
 */
namespace Shell
{
    public sealed class NodeStyleSelector
        : System.Windows.Controls.StyleSelector
    {
        public NodeStyleSelector()
        {
        }

        public override System.Windows.Style SelectStyle(
            object item, 
            System.Windows.DependencyObject container)
        {
            if (item is EntryRowViewModel)
            {
                // The resource key comes from the string table. TryFindResource returns null when
                // the key is missing, so the null check below covers that case.
                System.Windows.Style style = App.Current().TryFindResource(StringTable.Lookup(-274416261)) as System.Windows.Style;
                if (style != null)
                {
                    return style;
                }
            }
            return null;
        }
    }
}
