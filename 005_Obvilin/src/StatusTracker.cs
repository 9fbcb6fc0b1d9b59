/// <summary>
/// Holds one activity state, starting at its enum default; MarkActive sets Active, and both queries
/// compare against the stored state.
/// </summary>
public sealed class StatusTracker
{
    ActivityState state;


    public StatusTracker()
    {

    }


    public void MarkActive()
    {
		this.state = ActivityState.Active;
    }

    public bool IsIdle()
    {
        return this.state == ActivityState.Idle;
    }

    public bool IsActive()
    {
        return this.state == ActivityState.Active;
    }
}
