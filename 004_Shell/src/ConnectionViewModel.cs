/// <summary>
/// A row of the connections window (TreeListWindow): one node connection the console opened.
/// </summary>
public sealed class ConnectionViewModel
{
    private readonly NodeConnectionViewModel connection;

    public ConnectionViewModel(NodeConnectionViewModel connection)
    {
        this.connection = connection;
    }
}
