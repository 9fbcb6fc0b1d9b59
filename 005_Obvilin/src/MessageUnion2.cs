/*
 * Abstract MessagePack union base whose tag 0 deserializes as MessageCase.
 */
using MessagePack;

[MessagePackObject]
[Union(0, typeof(MessageCase))]
public abstract class MessageUnion2
{
}
