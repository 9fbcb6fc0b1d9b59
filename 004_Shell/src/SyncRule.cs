using System;
using MessagePack;
using Shell;
using Obvilin.BlipData.Common;
using Obvilin.Service.Shared;

public sealed class SyncRule
{
    private readonly Guid ruleId;
    private readonly bool enabled;
    private readonly bool allowShare;
    private readonly int maxCount;
    private readonly TimeSpan rangeWindow;
    private readonly TimeSpan blockWindow;
    private readonly string name;
    private readonly ConditionComponentMsgPack condition;
    private readonly int resetOnSuccessMode;
    private readonly long orderInGroup;

    public SyncRule(Guid ruleId, bool enabled, int maxCount, TimeSpan rangeWindow, TimeSpan blockWindow, string name, ConditionComponentMsgPack condition, int resetOnSuccessMode, long orderInGroup, bool allowShare)
    {
        this.ruleId = ruleId;
        this.enabled = enabled;
        this.maxCount = maxCount;
        this.rangeWindow = rangeWindow;
        this.blockWindow = blockWindow;
        this.name = name;
        this.condition = condition;
        this.resetOnSuccessMode = resetOnSuccessMode;
        this.orderInGroup = orderInGroup;
        this.allowShare = allowShare;
    }

    private static readonly Guid EmptyId = Guid.Empty;

    /// <summary>
    /// Fallback source for the limits; FromRuleInfo replaces invalid counts and windows with these
    /// values: 5, 240 minutes and 600 minutes.
    /// </summary>
    private static readonly SyncRule DefaultRule = new SyncRule(
        GetEmptyId(),
        true,
        5,
        TimeSpan.FromHours(4d),
        TimeSpan.FromHours(10d),
        string.Empty,
        new ProofChain(CombineKind.And, new ConditionComponentMsgPack[]
        {
            new EmptyCondition(string.Empty),
            new ServiceConfigRecord(RuleTreeEditor.GetBooleanField().DetectorInfoId, RuleTreeEditor.GetBooleanField().Identifier, CombineMode.Equal, new BoolLiteral(false), ConditionComponentFieldOperatorFlags.None, null)
        }),
        1,
        0L,
        true);

    public static Guid GetEmptyId()
    {
        return EmptyId;
    }

    public static SyncRule GetDefaultRule()
    {
        return DefaultRule;
    }

    public bool IsDefaultId()
    {
        return GetEmptyId() == GetRuleId();
    }

    /// <summary>
    /// Out-of-range longs become null instead of wrapping; for example, 2^31 gives null.
    /// </summary>
    private static int? ToInt32OrNull(long? value)
    {
        if (value.HasValue && value.Value <= int.MaxValue && value.Value >= int.MinValue)
        {
            return (int)value.Value;
        }
        return null;
    }

    private static ConditionComponentMsgPack? DeserializeCondition(byte[] data)
    {
        try
        {
            return MessagePackSerializer.Deserialize<ConditionComponentMsgPack>(data);
        }
        catch
        {
            return null;
        }
    }

    public static SyncRule? FromRuleInfo(RuleInfo ruleInfo)
    {
        int? resetMode = ToInt32OrNull(ruleInfo.ResetOnSuccessMode);
        // Only reset modes 0 to 2 are accepted; anything else rejects the whole rule.
        if (!resetMode.HasValue || resetMode.Value >= 3 || resetMode.Value < 0)
        {
            return null;
        }

        // An undecodable condition rejects the rule instead of defaulting it.
        ConditionComponentMsgPack? condition = DeserializeCondition(ruleInfo.ConditionMsgPack);
        if (condition == null)
        {
            return null;
        }

        int? count = ToInt32OrNull(ruleInfo.Count);
        // A count outside 1 to 200, or a missing one, falls back to 5.
        int maxCount = count.HasValue && count.Value >= 1 && count.Value <= 200
            ? count.Value
            : GetDefaultRule().GetMaxCount();

        int? range = ToInt32OrNull(ruleInfo.RangeMinutes);
        // Windows under 1 minute fall back to the defaults; there is no upper bound.
        int rangeMinutes = range.HasValue && range.Value >= 1
            ? range.Value
            : (int)GetDefaultRule().GetRangeWindow().TotalMinutes;

        int? block = ToInt32OrNull(ruleInfo.BlockMinutes);
        int blockMinutes = block.HasValue && block.Value >= 1
            ? block.Value
            : (int)GetDefaultRule().GetBlockWindow().TotalMinutes;

        return new SyncRule(
            ruleInfo.RuleID,
            ruleInfo.Enabled.GetValueOrDefault(),
            maxCount,
            TimeSpan.FromMinutes(rangeMinutes),
            TimeSpan.FromMinutes(blockMinutes),
            ruleInfo.Name,
            condition,
            resetMode.Value,
            ruleInfo.OrderInGroup.GetValueOrDefault(),
            ruleInfo.AllowShare ?? true);
    }

    public Guid GetRuleId()
    {
        return ruleId;
    }

    public bool Enabled => enabled;

    public bool IsAllowShare()
    {
        return allowShare;
    }

    public int GetMaxCount()
    {
        return maxCount;
    }

    public TimeSpan GetRangeWindow()
    {
        return rangeWindow;
    }

    public TimeSpan GetBlockWindow()
    {
        return blockWindow;
    }

    public string Name => name;

    public ConditionComponentMsgPack GetCondition()
    {
        return condition;
    }

    public int GetResetOnSuccessMode()
    {
        return resetOnSuccessMode;
    }

    public long OrderInGroup => orderInGroup;
}
