/*
 * Wraps server messages for MessagePack under member key 0, named "msgs".
 */
using MsgPack.Serialization;

public sealed class MessageList
{
	public MessageList()
	{
	}

	[MessagePackMember(0, Name = "msgs")]
	public ServerMessage[] Messages
	{
		get;
		set;
	}

	/// <summary>
	/// One shared instance whose Messages is an empty array rather than null.
	/// </summary>
	private static readonly MessageList none = new MessageList() { Messages = new ServerMessage[0] };

	public static MessageList None
	{
		get
		{
			return none;
		}
	}
}
