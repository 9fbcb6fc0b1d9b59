using System.Collections.Generic;
using MessagePack;

internal static class PayloadSerializer
{
	public static byte[] Serialize(IReadOnlyList<TextQuad> items)
	{
		// Serialized as a list, so Deserialize can read both overloads' output.
		return MessagePackSerializer.Serialize(items);
	}

	public static byte[] Serialize(TextQuad item)
	{
		// A single item is wrapped in a one-element array to keep the wire format a list.
		var array = new[] { item };
		return MessagePackSerializer.Serialize(array);
	}

	public static IReadOnlyList<TextQuad> Deserialize(byte[] serialized)
	{
		// Empty input yields an empty list rather than a MessagePack error.
		if (serialized.Length == 0)
			return System.Array.Empty<TextQuad>();

		try
		{
			// Any decoding failure is swallowed and returns an empty list, so callers cannot tell
			// bad data from no data.
			return MessagePackSerializer.Deserialize<IReadOnlyList<TextQuad>>(serialized);
		}
		catch (System.Exception)
		{
			// Marshalling error
			return System.Array.Empty<TextQuad>();
		}
	}
}
