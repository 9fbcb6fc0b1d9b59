namespace Obvilin.RemoteStatus.Common.Communication
{
    /// <summary>
    /// Common base of the ban information and status sections sent over the relay.
    /// </summary>
    public abstract class RelayBanInfoBase
    {
    }
}
