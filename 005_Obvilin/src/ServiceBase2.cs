using System.Threading.Tasks;

/// <summary>
/// The node's connection to the backend, which a node identity runs when asked to connect.
/// </summary>
internal abstract class ServiceBase2
{
    public abstract Task RunAsync();
}
