/*
 * Displays a tree rooted at an item store and, for each change on the node connection change
 * stream, adds a connection view model to that store on the UI dispatcher.
 */
using System;
using System.Reactive.Linq;

namespace Shell {
    public sealed partial class TreeListWindow : System.Windows.Window {
        [FlagBytes(1)]
        private readonly ItemStore store;

        public TreeListWindow() {
            InitializeComponent();
            MainTree.ItemAdapter = new TreeItemAdapter2();
            store = new ItemStore();
            MainTree.RootItem = store;
            // The subscription starts only after the store exists and is the tree root, so each
            // change lands in the displayed store.
            ChangeStream<NodeConnectionViewModel>.Get().Changes
                .ObserveOnDispatcher()
                .Subscribe(x => {
                    var connection = new ConnectionViewModel(x.GetItem());
                    store.AddItem(connection);
                });
        }
    }
}
