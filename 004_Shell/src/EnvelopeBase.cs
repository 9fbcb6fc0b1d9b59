using MessagePack;

/// <summary>
/// Base of the envelope messages that carry node data.
/// </summary>
[MessagePackObject(false)]
public abstract class EnvelopeBase
{
    protected EnvelopeBase()
    {
    }
}
