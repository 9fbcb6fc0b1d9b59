/// <summary>
/// Which way the access report nests IP groups and account names.
/// </summary>
public enum ViewMode
{
    IPAccount,
    AccountIP,
}
