namespace Obvilin.ProviderInterface.Common
{
    /// <summary>
    /// Windows logon types as the Security log numbers them.
    /// </summary>
    public enum DetectorWinlogonMessageType
    {
        NetworkConnectionLogin = 3,
        RemoteInteractiveLogin = 10,
    }
}
