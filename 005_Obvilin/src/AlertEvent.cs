/// <summary>
/// The operating system family the service reports for upgrade selection.
/// </summary>
public enum AlertEvent
{
    Windows,
    Linux
}
