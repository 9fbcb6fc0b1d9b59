using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Obvilin.Service.Shared;

namespace Shell
{
    /// <summary>
    /// The nodes tab: one row per node of the source's list. A double-click opens the node; the
    /// context menu is the one the source builds for the node.
    /// </summary>
    public sealed class NodeListView : UserControl
    {
        private readonly ListView list = new ListView();
        private INodeMenuSource? source;
        private IDisposable? subscription;

        public NodeListView()
        {
            var view = new GridView();
            foreach (var column in new[] { nameof(EndpointItemViewModel.MajorDetail), nameof(EndpointItemViewModel.OSDetail), nameof(EndpointItemViewModel.VersionDetail), nameof(EndpointItemViewModel.ConnInfo) })
            {
                view.Columns.Add(new GridViewColumn { Header = column, DisplayMemberBinding = new System.Windows.Data.Binding(column) });
            }

            list.View = view;
            list.MouseDoubleClick += OnDoubleClick;
            list.ContextMenuOpening += OnContextMenuOpening;
            list.ContextMenu = new ContextMenu();
            Content = list;
        }

        internal void Attach(INodeMenuSource menuSource)
        {
            source = menuSource;
            subscription?.Dispose();
            subscription = menuSource.GetNodes().Subscribe(nodes => Dispatcher.BeginInvoke(new Action(() => list.ItemsSource = nodes)));
        }

        private void OnDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (list.SelectedItem is EndpointItemViewModel node)
            {
                source?.OpenNode(node);
            }
        }

        private void OnContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            if (source is null || list.SelectedItem is not EndpointItemViewModel node)
            {
                e.Handled = true;
                return;
            }

            var menu = source.BuildNodeMenu(node);
            list.ContextMenu.Items.Clear();
            foreach (var item in menu.Items)
            {
                if (item.IsSeparator)
                {
                    list.ContextMenu.Items.Add(new Separator());
                    continue;
                }

                list.ContextMenu.Items.Add(new MenuItem
                {
                    Header = item.Text,
                    Command = item.Command,
                    IsEnabled = !item.IsDisabled,
                    FontWeight = item.IsDefault ? FontWeights.Bold : FontWeights.Normal,
                });
            }
        }

        /// <summary>
        /// What the list asks of its owner: the nodes, each node's menu, and opening a node.
        /// </summary>
        internal interface INodeMenuSource
        {
            NodeMenu BuildNodeMenu(EndpointItemViewModel node);

            void OpenNode(EndpointItemViewModel node, Guid? endpointId = default, ILabeledItem? context = null);

            ICurrentValue<ImmutableList<EndpointItemViewModel>> GetNodes();
        }

        /// <summary>
        /// A node's menu; IsGeneric tells the menu of a node without a connected service.
        /// </summary>
        internal sealed record NodeMenu(IReadOnlyList<NodeMenuItem> Items, bool IsGeneric);

        internal sealed record NodeMenuItem(string Text, bool IsSeparator, bool IsDisabled, ICommand? Command, bool IsDefault);
    }
}
