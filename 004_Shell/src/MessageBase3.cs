/*
 * MessagePack union base: tag 0 is UpgradeTarget, tag 1 is PayloadWrapper.
 */
using MessagePack;

[Union(0, typeof(UpgradeTarget)),
Union(1, typeof(PayloadWrapper))]
[MessagePackObject]
public abstract class MessageBase3
{

}
