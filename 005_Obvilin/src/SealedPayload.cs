using MessagePack;
using System;

/// <summary>
/// Keys 0 to 2 fix wire order; Body is held by reference, not copied.
/// </summary>
[MessagePackObject]
public sealed class SealedPayload : CommandRequest
{
    private readonly Guid _id;
    private readonly byte[] _body;
    private readonly string _label;

    public SealedPayload(Guid id, byte[] body, string label)
    {
        _id = id;
        _body = body;
        _label = label;
    }

    [Key(0)]
    public Guid Id
    {
        get { return _id; }
    }

    [Key(1)]
    public byte[] Body
    {
        get { return _body; }
    }

    [Key(2)]
    public string Label
    {
        get { return _label; }
    }
}
