/// <summary>
/// What an IP range change does to a list.
/// </summary>
public enum ChangeKind
{
    Add,
    Remove,
    Set = Add
}
