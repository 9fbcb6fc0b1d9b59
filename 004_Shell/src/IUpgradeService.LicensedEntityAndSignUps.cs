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

internal partial interface IUpgradeService
{
    /// <summary>
    /// The sign-ups waiting for their first sign-in.
    /// </summary>
    PendingSignUps GetPendingSignUps();
}

internal sealed partial class UpgradeService
{
    private readonly PendingSignUps pendingSignUps = new();

    public PendingSignUps GetPendingSignUps() => pendingSignUps;
}
