/*
 * Forwards messages to one replaceable callback; messages written before SetSink are dropped.
 */
using System;

#nullable enable

internal static class LogSink
{
	private static Action<string>? sink;

	public static void Write(string message)
	{
		sink?.Invoke(message);
	}

	public static void SetSink(Action<string> action)
	{
		sink = action;
	}
}
