using ActiproSoftware.Windows.Controls.Grids;
using ReactiveUI;

namespace Shell
{
    public sealed partial class GlobalBlockListSettingsView2
    {
        /// <summary>
        /// The candidates are the children of the list's root item (BlockListRootItem.Children);
        /// the bindings are set up on each activation.
        /// </summary>
        public GlobalBlockListSettingsView2()
        {
            InitializeComponent();
            BlockListTree.ItemAdapter = new TreeListBoxItemAdapter { ChildrenPath = "Children" };
            this.WhenActivated(disposables => SetupBindings(disposables));
        }
    }
}
