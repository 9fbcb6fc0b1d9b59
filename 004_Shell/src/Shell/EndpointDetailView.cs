using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Windows.Controls;
using Obvilin.Service.Shared;

namespace Shell
{
    /// <summary>
    /// The selected endpoint of a node's document: its connection, and the context (account or
    /// licence group) the document was opened for, with the node's panels by group.
    /// </summary>
    public sealed class EndpointDetailView : UserControl, ICriteriaView
    {
        private readonly TextBlock connection = new TextBlock();
        private readonly TextBlock context = new TextBlock();
        private readonly ListBox groupList = new ListBox { DisplayMemberPath = nameof(ServiceGroup.GroupName) };
        private readonly StackPanel panelArea = new StackPanel();
        private readonly Dictionary<BadgePanel, Grid> hosts = new Dictionary<BadgePanel, Grid>();
        private Lifetime endpointLifetime;
        private NodeConnectionViewModel? selectedEndpoint;

        public EndpointDetailView()
        {
            var header = new StackPanel { Children = { connection, context } };
            DockPanel.SetDock(header, Dock.Top);
            groupList.SelectionChanged += (sender, e) => App.Current().GetPipeline().Open((groupList.SelectedItem as ServiceGroup)?.GroupName);
            Content = new DockPanel { Children = { header, groupList, panelArea } };
        }

        public NodeConnectionViewModel? SelectedEndpoint
        {
            get => selectedEndpoint;
            set
            {
                if (value != selectedEndpoint)
                {
                    TearDown();
                    selectedEndpoint = value;
                    if (value != null)
                    {
                        ShowServices(value);
                    }
                }
                connection.Text = value?.ConnInfo ?? string.Empty;
            }
        }

        public void SetAuthorizationContext(ILabeledItem authorizationContext)
        {
            context.Text = authorizationContext.GetLabel();
        }

        public void TearDown()
        {
            foreach (var host in hosts)
            {
                host.Key.DetachFromHost(host.Value);
            }
            hosts.Clear();
            groupList.Items.Clear();
            panelArea.Children.Clear();
            endpointLifetime?.Dispose();
            endpointLifetime = null;
            selectedEndpoint = null;
            connection.Text = string.Empty;
        }

        /// <summary>
        /// The panels are made once the node's hub and connection are both there.
        /// </summary>
        private void ShowServices(NodeConnectionViewModel endpoint)
        {
            endpointLifetime = Lifetime.Forever.SubLifetime();
            var services = new ClientServices(endpoint.ConnectionSource, endpoint.KnownConnection, new DetailsViewModel(), new ConnectionHub(), endpointLifetime);
            endpointLifetime.DisposeAtEnd(services.GetSessions().CombineLatest(services.GetMessages(), (hub, messages) => hub != null && messages != null)
                .FirstAsync(ready => ready).ObserveOnDispatcher().Subscribe(_ => AddPanels(services)));
        }

        private void AddPanels(ClientServices services)
        {
            // CreateControl is not on IPanelDescriptor: each delegate's target is its descriptor.
            Func<ClientServices, BadgeElement, Control>[] creators =
            {
                new BlipRuleEditorSource().CreateControl, new IpListEditorPanel().CreateControl, new ServiceSettingsSection().CreateControl,
                new SmtpSettingsItem().CreateControl, new ReportRecipientsHost().CreateControl, new ViewFactory().CreateControl
            };
            foreach (var group in creators.GroupBy(create => ((IPanelDescriptor)create.Target).Group))
            {
                var panels = new List<BadgePanel>();
                foreach (var create in group)
                {
                    var panel = new BadgePanel((IPanelDescriptor)create.Target);
                    var badge = panel.ResolveTarget(new BadgeRequest(panel));
                    services.SetMonitor(badge);
                    hosts.Add(panel, new Grid());
                    panel.AttachToHost(hosts[panel], create(services, badge), services);
                    panels.Add(panel);
                }
                groupList.Items.Add(new ServiceGroup(group.Key, panels));
            }
            services.GetContext().DisposeAtEnd(App.Current().GetPipeline().OpenedGroup.ObserveOnDispatcher().Subscribe(ShowGroup));
        }

        private void ShowGroup(string groupName)
        {
            panelArea.Children.Clear();
            foreach (var host in hosts.Where(host => host.Key.Group.GroupName == groupName))
            {
                panelArea.Children.Add(host.Value);
            }
        }
    }
}
