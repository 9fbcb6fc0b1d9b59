/// <summary>
/// The state a node's schedule is in.
/// </summary>
public enum NodeState
{
    Unknown,
}
