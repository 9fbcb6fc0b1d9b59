/// <summary>
/// The processor architecture the service reports for upgrade selection.
/// </summary>
public enum LogEvent
{
    X86,
    X64,
    Arm,
    Arm64
}
