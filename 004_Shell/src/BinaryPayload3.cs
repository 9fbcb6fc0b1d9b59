/*
 * Envelope holding two GUIDs and a byte payload. MessagePack writes these as a three-element array
 * in key order, and the get-only properties are set only through the constructor.
 */
using System;
using MessagePack;

[MessagePackObject(false)]
public sealed class BinaryPayload3 : EnvelopeBase
{
    public BinaryPayload3(Guid firstId, Guid secondId, Byte[] payload)
    {
        FirstId = firstId;
        SecondId = secondId;
        Payload = payload;
    }

    [Key(0)]
    public Guid FirstId
    {
        get;
    }

    [Key(1)]
    public Guid SecondId
    {
        get;
    }

    [Key(2)]
    public Byte[] Payload
    {
        get;
    }
}
