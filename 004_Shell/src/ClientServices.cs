/*
 * Turns a selected service into the chain of reactive values that a connected client uses. The
 * constructor derives the service phase and the data root from the selection. It then builds a
 * DependencyHub for each non-null root and a BindingSet for each non-null hub, all tied to the
 * given lifetime. The other members are getters and setters over fields.
 */
using Obvilin.Console.Common.Connections;
using Obvilin.RelayCommunicationCommon;
using Obvilin.Service.Shared;
/// <summary>
/// Holds the services a connected client relies on
/// </summary>
public sealed class ClientServices
{
    /// <summary>
    /// The first four values follow the selected service and are set by the constructor.
    /// </summary>
    private readonly ICurrentValue<ServiceConfigurationPhase> profiles;
    private readonly ICurrentValue<Obvilin.BlipData.ObvilinService.Client.Root> clientRoot;
    private readonly ICurrentValue<BindingSet> bindings;
    private readonly ICurrentValue<DependencyHub> sessions;
    /// <summary>
    /// SetSelection replaces only this field. The derived values, and the permission lambda built
    /// in the constructor, keep using the selection that the constructor received.
    /// </summary>
    private ICurrentValue<AvailableObvilinService> selection;
    private Lifetime context;
    private ConnectionHub connections;
    private ICurrentValue<IServiceConfigurationConnection> messages;
    /// <summary>
    /// The constructor leaves this null, and only SetMonitor assigns it.
    /// </summary>
    private BadgeElement monitor;
    private DetailsViewModel logger;
    /// <summary>
    /// The phase and data root follow the selected service; each root gets its own hub, whose peer
    /// filter manager sends through the messages value, and bindings over that hub. The values it
    /// takes are also what the getters of the same name give.
    /// </summary>
    public ClientServices(ICurrentValue<AvailableObvilinService> selection, ICurrentValue<IServiceConfigurationConnection> messages, DetailsViewModel owner, ConnectionHub connectionHub, Lifetime lifetime)
    {
        this.selection = selection;
        this.messages = messages;
        this.logger = owner;
        this.connections = connectionHub;
        this.context = lifetime;
        // A null selection or a null phase value maps to a constant Unknown, so consumers of
        // profiles never see null while nothing is selected.
        this.profiles = selection.ToSerialCurrentValue(a => a?.CurrentServiceConfigurationPhase ?? CurrentValue.Unchanging(ServiceConfigurationPhase.Unknown), lifetime);
        // With no selection, the root becomes a constant null, and that null flows into sessions
        // and bindings below.
        this.clientRoot = selection.ToSerialCurrentValue(a => a?.DataModel ?? CurrentValue.Unchanging<Obvilin.BlipData.ObvilinService.Client.Root>(null), lifetime);
        this.sessions = this.clientRoot.ToCurrentValue(root =>
        {
            // A null root gives a null hub, and then a null BindingSet, so callers of GetSessions
            // and GetBindings must handle null.
            if (root == null)
            {
                return null;
            }
            // One resolver is built per root from its translation strings and shared by the
            // registry, the peer filter manager and the hub.
            var resolver = new DetectorNameResolver(root.Text.TranslationStrings.ObservableCache.Items);
            var registry = new ObservationRegistry(root, connectionHub, resolver, lifetime);
            // The permission lambda reads the selection each time it is called and gives None when
            // nothing is selected.
            return new DependencyHub(root, registry, new PeerFilterManager(owner, root.Status, root.Configuration.Settings, root.Configuration.Requirements, root.Basic.Environment, resolver, registry, () => selection.Value?.EffectiveUserPermission.Value ?? AuthenticationTicketUserPermission.None, new ServiceMessageForwarder(messages)), resolver);
        }, lifetime);
        // A new BindingSet is built from each new hub's options and IP info context.
        this.bindings = this.sessions.ToCurrentValue(hub => hub == null ? null : new BindingSet(hub.GetOptions(), hub.IPInfoContext), lifetime);
    }
    public ICurrentValue<ServiceConfigurationPhase> GetProfiles()
    {
        return this.profiles;
    }
    public ICurrentValue<Obvilin.BlipData.ObvilinService.Client.Root> GetClientRoot()
    {
        return this.clientRoot;
    }
    public ICurrentValue<BindingSet> GetBindings()
    {
        return this.bindings;
    }
    public ICurrentValue<DependencyHub> GetSessions()
    {
        return this.sessions;
    }
    public ICurrentValue<AvailableObvilinService> GetSelection()
    {
        return this.selection;
    }
    public void SetSelection(ICurrentValue<AvailableObvilinService> a)
    {
        this.selection = a;
    }
    public Lifetime GetContext()
    {
        return this.context;
    }
    /// <summary>
    /// Setters do not rebuild the sessions or bindings, which stay tied to the lifetime passed to
    /// the constructor.
    /// </summary>
    public void SetContext(Lifetime a)
    {
        this.context = a;
    }
    public ConnectionHub GetConnections()
    {
        return this.connections;
    }
    public void SetConnections(ConnectionHub a)
    {
        this.connections = a;
    }
    public ICurrentValue<IServiceConfigurationConnection> GetMessages()
    {
        return this.messages;
    }
    public void SetMessages(ICurrentValue<IServiceConfigurationConnection> a)
    {
        this.messages = a;
    }
    public BadgeElement GetMonitor()
    {
        return this.monitor;
    }
    public void SetMonitor(BadgeElement a)
    {
        this.monitor = a;
    }
    public DetailsViewModel GetLogger()
    {
        return this.logger;
    }
    public void SetLogger(DetailsViewModel a)
    {
        this.logger = a;
    }
    /// <summary>
    /// Forwards messages to the current service endpoint
    /// </summary>
    private sealed class ServiceMessageForwarder : PeerFilterManager.IMessageSender
    {
        private readonly ICurrentValue<IServiceConfigurationConnection> endpoint;
        public ServiceMessageForwarder(ICurrentValue<IServiceConfigurationConnection> a)
        {
            this.endpoint = a;
        }
        public void Send<TMessage>(TMessage a) where TMessage : Obvilin.Service.Shared.BlipMessageToService
        {
            // The current connection is read at each send, so messages go to whichever endpoint
            // the value holds at that moment.
            this.endpoint.Value.SendMessage<TMessage>(a);
        }
    }
}
