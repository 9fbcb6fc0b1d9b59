/// <summary>
/// What the licence database knows of a node's account and licence group.
/// </summary>
internal partial interface IUpgradeService
{
    /// <summary>
    /// A node's account and licence group, with the database's info of each as it changes.
    /// </summary>
    internal interface LicensedEntity
    {
        InfoSource<AppDataStore.AccountInfo> AccountSource { get; }

        InfoSource<AppDataStore.LicenseGroupInfo> GroupSource { get; }
    }
}
