/// <summary>
/// A list of recorded states.
/// </summary>
public sealed class CheckpointList<T>
{
}
