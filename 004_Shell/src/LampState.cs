/// <summary>
/// The state a status lamp shows.
/// </summary>
public enum LampState
{
    Unknown,
    Neutral,
    Ok,
    Connected,
    Warning,
    Warn,
    Error,
    Bad,
    Off,
    Ignore,
}
