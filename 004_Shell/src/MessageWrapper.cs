/*
 * A MessagePack message, derived from MessageBase2, that carries one RegistrationOutcome
 * serialized under key 0.
 */
using MessagePack;

[MessagePackObject]
public sealed class MessageWrapper
    :
        MessageBase2
{
    public MessageWrapper(RegistrationOutcome payload)
    {
        Payload = payload;
    }

    [Key(0)]
    public RegistrationOutcome Payload { get; }
} // class MessageWrapper
