using System;

public sealed partial class PeerFilterManager
{
    /// <summary>
    /// Which of the node's lists hold an address; one address can be on several.
    /// </summary>
    [Flags]
    public enum AppliedForm
    {
        Blocklist = 1,
        Safelist = 2,
        CBL = 4,
        BlockListCandidate = 8,
    }
}
