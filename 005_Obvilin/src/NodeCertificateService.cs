/// <summary>
/// The node's identity as the backend certified it, published to the services that announce,
/// license and link the node. Null while the node has none.
/// </summary>
internal sealed class NodeCertificateService
{
    private readonly ObservableValue<SessionHandle> currentNodeConfig = new ObservableValue<SessionHandle>(null, null);

    public StateObservable<SessionHandle> CurrentNodeConfig => currentNodeConfig.AsObservable();

    public StateObservable<ClientSession> CurrentSession => currentNodeConfig.Project(handle => handle?.GetSession());
}
