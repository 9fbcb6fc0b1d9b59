using MessagePack;

/// <summary>
/// Union tags 0 and 1 are written to the wire; they must stay fixed per subtype.
/// </summary>
[MessagePackObject(keyAsPropertyName: false)]
[Union(0, typeof(DataMessage))]
[Union(1, typeof(AccountItem2))]
public abstract class ChannelMessage
{
	protected ChannelMessage()
	{
	}
}
