using ActiproSoftware.Windows.Controls.Grids;
using System.Windows.Controls;
using System.Collections.Generic;
using System.Collections.Immutable;
using System;
using System.Windows.Input;
using System.Windows;
using System.Windows.Markup;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;

namespace Shell
{
    public sealed class ServiceTreeControl : UserControl, IComponentConnector
    {
        ObservableItems items;

        Action<ImmutableHashSet<Guid>> confirmCallback;

        Action cancelCallback;

        bool isUpdatingChecks;

        internal Button confirmButton;

        internal Button cancelButton;

        internal TreeListView serviceTreeView;

        internal TreeListViewColumn nameColumn;

        bool contentLoaded;

        public ServiceTreeControl()
        {
            InitializeComponent();
            serviceTreeView.ItemAdapter = new TreeItemAdapter3();
            Item[] b = {
                new Item(Guid.Empty, "/•"),
                new Item(Guid.Empty, "/••┬"),
                new Item(Guid.Empty, "/•┬»")
            };
            items = new ObservableItems(b);
            serviceTreeView.RootItem = items;
            serviceTreeView.IsRootItemVisible = false;
        }

        internal void LoadServiceNodes(IEnumerable<ServiceNodeInfo> a, Action<ImmutableHashSet<Guid>> b, Action c)
        {
            items = new ObservableItems(a.Select(n => new Item(n.ServiceNodeID, n.Name)).OrderBy(e => App.Current().GetDispatcherContext().GetNodeEntry(e.ServiceNodeID, e.Name).Nickname.Value ?? e.Name));
            serviceTreeView.RootItem = items;
            confirmCallback = b;
            cancelCallback = c;
        }

        void ToggleSelectedItems(KeyEventArgs a)
        {
            if (a.Key == Key.Space)
            {
                var b = serviceTreeView.SelectedItems.OfType<Item>().ToArray();
                a.Handled = true;
                if (!b.HasItems())
                {
                    return;
                }
                var c = !b.All(e => e.IsChecked == true);
                isUpdatingChecks = true;
                foreach (var m in b)
                {
                    m.IsChecked = c;
                }
                isUpdatingChecks = false;
            }
        }

        void OnTreePreviewKeyDown(object a, KeyEventArgs b) => ToggleSelectedItems(b);

        void OnConfirmClick(object a, RoutedEventArgs b)
        {
            if (confirmCallback is { } c)
            {
                c(items.GetItems().Where(e => e.IsChecked == true).Select(e => e.ServiceNodeID).ToImmutableHashSet());
                confirmCallback = null;
                cancelCallback = null;
            }
        }

        void OnCancelClick(object a, RoutedEventArgs b)
        {
            if (cancelCallback is { } c)
            {
                c();
                confirmCallback = null;
                cancelCallback = null;
            }
        }

        [DebuggerNonUserCode]
        [GeneratedCode("PresentationBuildTasks", "7.0.0.0")]
        public void InitializeComponent()
        {
            if (contentLoaded)
            {
                return;
            }
            contentLoaded = true;
            var a = new Uri("/• 4.3.501.0 (dân bisericilor adev©rate - ortodox) м 2023-08-29 22:15:38 UTC • Üload/Controls/ServiceGroupGroupingView.xaml", UriKind.Relative);
            Application.LoadComponent(this, a);
        }

        [DebuggerNonUserCode]
        [EditorBrowsable(EditorBrowsableState.Never)]
        [GeneratedCode("PresentationBuildTasks", "7.0.0.0")]
        void IComponentConnector.Connect(int a, object b)
        {
            switch (a)
            {
                case 1:
                    confirmButton = (Button)b;
                    confirmButton.Click += OnConfirmClick;
                    break;
                case 2:
                    cancelButton = (Button)b;
                    cancelButton.Click += OnCancelClick;
                    break;
                case 3:
                    serviceTreeView = (TreeListView)b;
                    serviceTreeView.PreviewKeyDown += OnTreePreviewKeyDown;
                    break;
                case 4:
                    nameColumn = (TreeListViewColumn)b;
                    break;
                default:
                    contentLoaded = true;
                    break;
            }
        }
    }
}
