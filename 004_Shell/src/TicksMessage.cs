/*
 * Record carrying one 64-bit tick count, serialized by MessagePack under key 0 and set only by the
 * constructor.
 */
using System.Net.WebSockets;
using MessagePack;

[MessagePackObject(false)]
public sealed class TicksMessage : RecordBase
{
    private readonly long ticks;

    public TicksMessage(long ticks)
    {
        this.ticks = ticks;
    }

    [MessagePack.Key((byte)0)]
    public long Ticks
    {
        get
        {
            return this.ticks;
        }
    }
}
