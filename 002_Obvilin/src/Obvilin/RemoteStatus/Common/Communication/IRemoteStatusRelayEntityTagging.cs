namespace Obvilin.RemoteStatus.Common.Communication
{
    /// <summary>
    /// A relay value that carries an entity tag: a hash of its packed form, so a receiver can tell
    /// whether its copy is current.
    /// </summary>
    public interface IRemoteStatusRelayEntityTagging
    {
        int EntityTag { get; set; }
    }
}
