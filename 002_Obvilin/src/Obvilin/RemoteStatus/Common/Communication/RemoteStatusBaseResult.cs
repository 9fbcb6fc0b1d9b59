namespace Obvilin.RemoteStatus.Common.Communication {
    /// <summary>
    /// Common base of the status results a client sends to the relay.
    /// </summary>
    public abstract class RemoteStatusBaseResult {
    }
}
