/// <summary>
/// The state of a session identity.
/// </summary>
public enum DefaultMarker
{
    None,
    Faulted,
}
