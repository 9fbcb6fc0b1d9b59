/*
 * Holds two byte arrays as a MessagePack message. Keys 0 and 1 fix their positions in the
 * serialized array, so changing either key changes the wire format.
 */
using System;
using MessagePack;
using Obvilin.Backend.Client;

[MessagePackObject(false)]
public sealed class BinaryPair : MessageBase2, IConstructible<UdpAnnouncementSignedDataModel>, IMarker
{
    public BinaryPair(Byte[] first, Byte[] second)
    {
        First = first;
        Second = second;
    }

    [Key(0)]
    public Byte[] First
    {
        get;
    }

    [Key(1)]
    public Byte[] Second
    {
        get;
    }
}
