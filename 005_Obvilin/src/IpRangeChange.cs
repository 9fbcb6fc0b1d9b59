/*
 * Immutable record of one change to a device's IP range, created only through the two factories: a
 * Set keeps the source it came from, while a Remove keeps only the device id and range.
 */
using System;

using Obvilin.Common;

internal readonly struct IpRangeChange
{
    private readonly ChangeKind operation;
    private readonly Guid deviceId;
    private readonly IpSource? source;
    private readonly IPRange range;

    private IpRangeChange(ChangeKind operation,
        Guid deviceId,
        IpSource? source,
        IPRange range)
    {
        this.operation = operation;
        this.deviceId = deviceId;
        this.source = source;
        this.range = range;
    }

    public ChangeKind Operation() => operation;

    public Guid DeviceId() => deviceId;

    public IpSource? Source { get => source; }

    public IPRange Range() => range;

    /// <summary>
    /// Both the device id and the range are read from the source, so a Set always agrees with its
    /// source.
    /// </summary>
    public static IpRangeChange CreateSet(IpSource source) =>
        new(ChangeKind.Set, source.GetId(), source, source.GetRange());

    /// <summary>
    /// Source is null for removals, so Operation tells whether it can be read.
    /// </summary>
    public static IpRangeChange CreateRemove(Guid deviceId, IPRange range) =>
        new(ChangeKind.Remove, deviceId, null, range);
}
