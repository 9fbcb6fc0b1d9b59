/// <summary>
/// The state of the application a client identity belongs to.
/// </summary>
public enum PresenceState
{
    Unknown,
}
