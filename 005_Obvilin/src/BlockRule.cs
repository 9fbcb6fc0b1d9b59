using System;

/// <summary>
/// One blocking rule: when its condition has matched the threshold number of observations of an
/// address within the window, the address is blocked for the duration.
/// </summary>
public sealed class BlockRule
{
    private readonly Guid id;
    private readonly bool enabled;
    private readonly string name;
    private readonly TimeSpan window;
    private readonly int threshold;
    private readonly TimeSpan duration;
    private readonly Rule condition;
    private readonly ResetMode resetMode;
    private readonly Guid groupId;
    private readonly long sortOrder;
    private readonly bool allowShare;

    public BlockRule(Guid id, bool enabled, string name, TimeSpan window, int threshold, TimeSpan duration, Rule condition, ResetMode resetMode, Guid groupId, long sortOrder, bool allowShare)
    {
        this.id = id;
        this.enabled = enabled;
        this.name = name;
        this.window = window;
        this.threshold = threshold;
        this.duration = duration;
        this.condition = condition;
        this.resetMode = resetMode;
        this.groupId = groupId;
        this.sortOrder = sortOrder;
        this.allowShare = allowShare;
    }

    public Guid GetId() => id;

    public Guid GetGuid() => id;

    public Guid GetRuleId() => id;

    public bool IsEnabled() => enabled;

    public string GetName() => name;

    public TimeSpan GetWindow() => window;

    public TimeSpan GetEventWindow() => window;

    public int GetThreshold() => threshold;

    public int GetEventCount() => threshold;

    public TimeSpan GetDuration() => duration;

    public TimeSpan GetBlockDuration() => duration;

    public Rule GetCondition() => condition;

    public Rule GetAddresses() => condition;

    public ResetMode GetAction() => resetMode;

    public ResetMode GetKind() => resetMode;

    public Guid GetGroupId() => groupId;

    public Guid GetRuleGroupGuid() => groupId;

    public long GetSortOrder() => sortOrder;

    public int GetPriority() => (int)sortOrder;

    public long GetRuleGroupId() => sortOrder;

    /// <summary>
    /// Whether blocks made by this rule may be shared with other nodes.
    /// </summary>
    public bool IsPinned() => allowShare;

    public bool IsBuiltIn() => allowShare;
}

/// <summary>
/// What a successful logon from an address does to the observations counted against it.
/// </summary>
public enum ResetMode : byte
{
    None,
    Reset
}
