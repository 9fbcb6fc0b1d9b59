/// <summary>
/// Whether a panel or its parent is busy.
/// </summary>
public enum PanelState
{
    Idle,
    Busy,
    ParentBusy,
}
