using MessagePack;

[MessagePackObject]
public sealed class ActiveFlag : MessageBase2
{
	[Key(0)]
	public bool Active { get; }

	public ActiveFlag(bool active)
	{
		Active = active;
	}
}
