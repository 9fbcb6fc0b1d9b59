/*
 * MessagePack message pairing a ticket outcome with an authentication ticket under keys 0 and 1.
 * Both are set once in the constructor and have no setters.
 */
using System.Collections.Concurrent;
using MessagePack;
using Obvilin.RelayCommunicationCommon;

[MessagePackObject(false)]
public sealed class PairMessage : MessageBase2
{
    private readonly TicketOutcome first;
    private readonly AuthenticationTicket second;

    public PairMessage(TicketOutcome first, AuthenticationTicket second)
    {
        this.first = first;
        this.second = second;
    }

    [MessagePack.Key((byte)0)]
    public TicketOutcome First
    {
        get
        {
            return this.first;
        }
    }

    [MessagePack.Key((byte)1)]
    public AuthenticationTicket Second
    {
        get
        {
            return this.second;
        }
    }
}
