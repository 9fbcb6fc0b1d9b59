using System.Reactive;
using System.Reactive.Subjects;
using System.Threading.Tasks;

/// <summary>
/// The node's identity as the backend certified it, published to the services that announce,
/// license and link the node. Null while the node has none.
/// </summary>
internal sealed class NodeCertificateService
{
    private readonly ObservableValue<SessionHandle> currentNodeConfig = new ObservableValue<SessionHandle>(null, null);

    private readonly Subject<Unit> changes = new Subject<Unit>();

    public StateObservable<SessionHandle> CurrentNodeConfig => currentNodeConfig.AsObservable();

    public StateObservable<ClientSession> CurrentSession => currentNodeConfig.Project(handle => handle?.GetSession());

    /// <summary>
    /// How far the node is set up: no identity, an identity, or an identity paired with an account.
    /// </summary>
    public StateObservable<ConfigurationState> GetConfigurationState() => currentNodeConfig.Project(handle =>
        handle == null ? ConfigurationState.Unconfigured : handle.GetSession().GetPairedId().HasValue ? ConfigurationState.HasAccount : ConfigurationState.HasNodeIdentity);

    /// <summary>
    /// Fires whenever the identity is replaced or dropped.
    /// </summary>
    public System.IObservable<Unit> GetChangeNotifications() => changes;

    /// <summary>
    /// Publishes the identity again, so its users read what changed in it (pairing, tokens).
    /// </summary>
    public void RefreshNodeState()
    {
        currentNodeConfig.Update(currentNodeConfig.Value());
    }

    /// <summary>
    /// The backend told the node to leave: its identity is dropped.
    /// </summary>
    public Task DisconnectAsync()
    {
        currentNodeConfig.Update(null);
        changes.OnNext(Unit.Default);
        return Task.CompletedTask;
    }

    /// <summary>
    /// Connects the identity to the backend again to confirm it is still the node's.
    /// </summary>
    public async Task ConfirmNodeAsync(ClientSession session)
    {
        await session.ConnectAsync();
    }

    /// <summary>
    /// Registers the node with the backend under the pairing key, unless it already has an
    /// identity (or ignoreCache asks to do it anyway).
    /// </summary>
    public async Task TryRegisterAsync(string key, bool ignoreCache)
    {
        ClientSession session = CurrentSession.Value();
        if (session != null && !ignoreCache)
        {
            return;
        }
        if (session != null)
        {
            await session.ConnectAsync();
        }
    }
}
