/// <summary>
/// What the access report counts per master row.
/// </summary>
public enum MasterCountKind
{
    Account,
    IP,
    Log,
}
