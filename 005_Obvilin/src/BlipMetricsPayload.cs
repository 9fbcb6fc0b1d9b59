using System.Collections.Generic;
using MessagePack;
using Obvilin.Service.Shared;

/// <summary>
///     A message carrying blip metrics.
/// </summary>
[MessagePackObject]
public sealed class BlipMetricsPayload
{
    /// <summary>
    /// Key order 0 and 1 defines the MessagePack array layout. Reordering or renumbering breaks
    /// compatibility with messages already encoded.
    /// </summary>
    private readonly IReadOnlyList<BlipMetric> _blipMetrics;

    /// <summary>
    /// Nullable, so a payload can be sent without a timestamp. The metrics list is kept as passed.
    /// </summary>
    private readonly Timestamp? _timestamp;

    /// <summary>
    ///     Initializes a new instance of the <see cref="BlipMetricsPayload" /> class.
    /// </summary>
    /// <param name="metrics">The metrics.</param>
    /// <param name="timestamp">The timestamp.</param>
    public BlipMetricsPayload(IReadOnlyList<BlipMetric> metrics, Timestamp? timestamp)
    {
        _blipMetrics = metrics;
        _timestamp = timestamp;
    }

    /// <summary>
    ///     Gets the metrics.
    /// </summary>
    [Key(0)]
    public IReadOnlyList<BlipMetric> BlipMetrics => _blipMetrics;

    /// <summary>
    ///     Gets the timestamp.
    /// </summary>
    [Key(1)]
    public Timestamp? Timestamp => _timestamp;
}
