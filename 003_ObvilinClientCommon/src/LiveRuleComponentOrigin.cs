namespace Obvilin.ClientCommon
{
    /// <summary>
    /// Where a part of a live rule comes from: a list, a detector block, or logons seen from an
    /// address that is not blocked.
    /// </summary>
    public enum LiveRuleComponentOrigin
    {
        LocalBlacklist,
        GlobalBlacklist,
        Block,
        UnblockedEvidence
    }
}
