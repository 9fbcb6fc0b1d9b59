using MessagePack;

/// <summary>
/// Both overloads serialize with the default MessagePack options.
/// </summary>
public static class MessagePackExtensions
{
	public static byte[] ToBytes(this RecordBase record)
	{
		return MessagePackSerializer.Serialize(record);
	}

	public static byte[] ToBytes(this ServiceMessage message)
	{
		return MessagePackSerializer.Serialize(message);
	}
}
