using System;
using Obvilin.BlipData.Common;
using Obvilin.Service.Shared;

/// <summary>
/// One block as IpBlockStatus reads it, from either the live block list (which knows no start,
/// country or early end: its end is the expiry) or a block lookup.
/// </summary>
internal sealed class BlockInfoAdapter
{
    private readonly ContinuousBlockInfo? live;
    private readonly BlipLookupContinuousBlockInfo? lookup;

    public BlockInfoAdapter(ContinuousBlockInfo live)
    {
        this.live = live;
    }

    public BlockInfoAdapter(BlipLookupContinuousBlockInfo lookup)
    {
        this.lookup = lookup;
    }

    public string QueriedIP => lookup?.Range ?? live!.Range;

    public long GetContinuousId() => lookup?.ContinuousID ?? live!.ContinuousID ?? 0;

    public DateTime? GetStarted() => lookup?.BlockStartedTimestamp;

    public DateTime? GetEnded() => lookup?.EndedTimestamp;

    public DateTime GetExpires() => lookup?.BlockEndTimestamp ?? live!.EndTimestamp ?? DateTime.MaxValue;

    public string? GetCountryCode() => lookup?.PatchedCountryCode;

    public byte[]? GetBlockConditionData() => lookup?.BlockConditions ?? live!.BlockConditions;

    public byte[]? GetContextExtraInfoData() => lookup?.BlockConditionExtraInfos ?? live!.BlockConditionExtraInfos;
}

/// <summary>
/// A block condition that names itself for display.
/// </summary>
internal interface IDisplayNamedCondition
{
    string DisplayName { get; }
}
