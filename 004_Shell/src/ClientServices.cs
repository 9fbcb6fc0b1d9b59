using Obvilin.Console.Common.Connections;
/// <summary>
/// Holds the services a connected client relies on
/// </summary>
public sealed class ClientServices
{
    /// <summary>
    /// The first four values are never assigned in the shown code, so their getters return null
    /// until set elsewhere.
    /// </summary>
    private readonly ObservableValue<ServiceConfigurationPhase> profiles;
    private readonly ObservableValue<Obvilin.BlipData.ObvilinService.Client.Root> clientRoot;
    private readonly ObservableValue<BindingSet> bindings;
    private readonly ObservableValue<DependencyHub> sessions;
    /// <summary>
    /// Each setter replaces the reference only and raises no notification, so holders of the old
    /// value keep it.
    /// </summary>
    private ObservableValue<ServiceConnectionModel> selection;
    private ScopeLifetime context;
    private ConnectionHub connections;
    private ObservableValue<ServiceEndpoint> messages;
    private BadgeElement monitor;
    private DetailsViewModel logger;
    public ObservableValue<ServiceConfigurationPhase> GetProfiles()
    {
        return this.profiles;
    }
    public ObservableValue<Obvilin.BlipData.ObvilinService.Client.Root> GetClientRoot()
    {
        return this.clientRoot;
    }
    public ObservableValue<BindingSet> GetBindings()
    {
        return this.bindings;
    }
    public ObservableValue<DependencyHub> GetSessions()
    {
        return this.sessions;
    }
    public ObservableValue<ServiceConnectionModel> GetSelection()
    {
        return this.selection;
    }
    public void SetSelection(ObservableValue<ServiceConnectionModel> a)
    {
        this.selection = a;
    }
    public ScopeLifetime GetContext()
    {
        return this.context;
    }
    public void SetContext(ScopeLifetime a)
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
    /// <summary>
    /// The forwarder below reads the endpoint value at send time, so swapping the inner value
    /// redirects later sends.
    /// </summary>
    public ObservableValue<ServiceEndpoint> GetMessages()
    {
        return this.messages;
    }
    public void SetMessages(ObservableValue<ServiceEndpoint> a)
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
        private readonly ObservableValue<ServiceEndpoint> endpoint;
        public ServiceMessageForwarder(ObservableValue<ServiceEndpoint> a)
        {
            this.endpoint = a;
        }
        public void Send<TMessage>(TMessage a) where TMessage : Obvilin.Service.Shared.BlipMessageToService
        {
            // Throws if the endpoint value is null when a message is sent; delivery is left to the
            // endpoint.
            this.endpoint.Value.Send<TMessage>(a);
        }
    }
}
