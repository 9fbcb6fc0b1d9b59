/// <summary>
/// How the access report sorts its detail rows.
/// </summary>
public enum DetailSortKind
{
    IPLogCount,
    IPAddress,
    AccountLogCount,
    AccountName,
}
