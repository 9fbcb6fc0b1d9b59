/// <summary>
/// The state a status lamp shows. The second names are the same states under the names other
/// callers use.
/// </summary>
public enum LampState
{
    Off,
    Ok,
    Warn,
    Bad,
    Ignore,
    Neutral = Off,
    Connected = Ok,
    Warning = Warn,
    Error = Bad,
    Unknown = Ignore,
}
