/// <summary>
/// Whether a peer connection is currently in use.
/// </summary>
public enum ActivityState
{
    Idle,
    Active
}
