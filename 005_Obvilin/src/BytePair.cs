using MessagePack;

/// <summary>
/// Serialized by integer key, so FirstBytes stays key 0 and SecondBytes key 1 for existing peers.
/// </summary>
[MessagePackObject]
public sealed class BytePair : EntryData
{
    private readonly byte[] _firstBytes;
    private readonly byte[] _secondBytes;

    public BytePair(byte[] firstBytes, byte[] secondBytes)
    {
        _firstBytes = firstBytes;
        _secondBytes = secondBytes;
    }

    [Key(0)]
    public byte[] FirstBytes
    {
        get { return _firstBytes; }
    }

    [Key(1)]
    public byte[] SecondBytes
    {
        get { return _secondBytes; }
    }
}
