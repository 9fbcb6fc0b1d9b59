/*
 * Immutable MessagePack message that pairs an optional list of metrics with an optional presence
 * scope, with keys 0 and 1 fixing the wire order.
 */
using System.Collections.Generic;
using MessagePack;
using Obvilin.Service.Shared;

[MessagePackObject]
public sealed class BlipMetricBatch
{
    [Key(0)]
    public IReadOnlyList<BlipMetric>? Metrics { get; }

    [Key(1)]
    public PresenceRealtimeMessage? Scope { get; }

    // Constructors
    public BlipMetricBatch(
        IReadOnlyList<BlipMetric>? metrics,
        PresenceRealtimeMessage? scope)
    {
        this.Metrics = metrics;
        this.Scope = scope;
    }
}
