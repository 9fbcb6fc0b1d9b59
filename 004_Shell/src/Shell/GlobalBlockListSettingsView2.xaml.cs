using ActiproSoftware.Windows.Controls.Grids;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

using Obvilin.Console.Windows.Controls;
using Obvilin.Service.Shared;

using ReactiveUI;
using System.Reactive.Disposables;
using System.Linq.Expressions;
using System.Reactive.Linq;


namespace Shell
{
    /// <summary>
    /// Global Block List Settings Page
    /// </summary>
    public sealed partial class GlobalBlockListSettingsView2 : GlobalBlockListSettingsView
    {
        public static readonly DependencyProperty IPInfoContextProperty = DependencyProperty.Register(StringTable.Lookup(-274366755), typeof(PeerFilterManager), typeof(GlobalBlockListSettingsView2), new PropertyMetadata(null));

        public PeerFilterManager? IPInfoContext
        {
            get => (PeerFilterManager?)GetValue(IPInfoContextProperty);
            set => SetValue(IPInfoContextProperty, value);
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            var days = DaysConverter.GetDaysOrDefault(DaysEditBox.Value);
            if (days != ViewModel!.Days.Value)
            {
                // 変更を要求する
                ViewModel.Endpoint.Value.SendMessage(new BlipChangeGlobalBlockListSettingsMessageToService(days));
            }
        }

        private void InfoTreeListView_ColumnHeaderTapped(object? sender, TreeListViewColumnEventArgs e)
        {
            if (BlockListTree.RootItem is not BlockListRootItem root) return;
            var column = e.Column;
            TreeListSorter.Sort<BlockListCandidate, BlockListColumnValue>(BlockListTree, column, root.GetColumnComparer());
        }

        private void SetupBindings(CompositeDisposable disposables)
        {
            var lifetime = Lifetime.Forever.SubLifetime();
            lifetime.DisposeWith(disposables);

            this.WhenAnyValue(x => x.ViewModel.IPContext)
            .ObserveOnDispatcher()
            .Subscribe(context =>
            {
                IPInfoContext = context;
            })
            .DisposeWith(disposables);

            this.WhenAnyValue(x => x.ViewModel.IsReadOnly).Switch()
            .ObserveOnDispatcher()
            .Subscribe(isReadOnly =>
            {
                SettingsPanel.IsEnabled = !isReadOnly;
            })
            .DisposeWith(disposables);

            DaysEditBox.Minimum = 0;
            DaysEditBox.Maximum = 30;

            ApplyButton.Click += OkButton_Click;

            this.WhenAnyValue(x => x.ViewModel.Candidates)
            .ObserveOnDispatcher()
            .Subscribe(x => 
            {
                if (x == null) return;
                var rootItem = new BlockListRootItem(x, lifetime);
                BlockListTree.RootItem = rootItem;
                rootItem.GetColumnComparer().ArrangeTreeList(BlockListTree);

            })
            .DisposeWith(disposables);

            this.WhenAnyValue(x => x.ViewModel)
            .ObserveOnDispatcher()
            .Subscribe(viewModel =>
            {
                viewModel.Days
                .ObserveOnDispatcher()
                .Subscribe(days =>
                {
                    DaysEditBox.IsEnabled = true;
                    DaysEditBox.Value = days;
                    StatusRun.Text = days == 1 ? StringTable.Lookup(-274371695) : StringTable.Lookup(-274384932);
                })
                .DisposeWith(disposables);
            })
            .DisposeWith(disposables);

            ObservableEx.CombineLatest(this.WhenAnyValue(x => x.DaysEditBox.Value), ViewModel!.Days)
            .ObserveOnDispatcher()
            .Subscribe(x =>
            {
                var (daysInTextBox, daysInVM) = x;
                StatusRun.Text = daysInTextBox == 1 ? StringTable.Lookup(-274371695) : StringTable.Lookup(-274384932);
                ApplyButton.IsEnabled = daysInTextBox != daysInVM;
            })
            .DisposeWith(disposables);
        }
    }
}
