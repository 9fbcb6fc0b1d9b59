using MessagePack;
using Obvilin.Backend.Client;

/// <summary>
/// Response message wrapping one registration outcome; the payload is serialized at key 0.
/// </summary>
[MessagePackObject]
public sealed class MessageWrapper
    :
        MessageBase2
{
    public MessageWrapper(DirectoryAccountCreateOutcome payload)
    {
        Payload = payload;
    }

    [Key(0)]
    public DirectoryAccountCreateOutcome Payload { get; }
} // class MessageWrapper
