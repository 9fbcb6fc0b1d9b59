/*
 * Defines the MessagePack message the service sends to forward one log entry, with its level,
 * timestamp, text and category at fixed key indexes 0 to 3.
 */
using MessagePack;
using System;

namespace Obvilin.Service.Shared
{
#pragma warning disable CA1812 // Never instantiated; this is just the message set for communications

	/// <summary>
	/// The get-only properties are filled through the constructor when the message is deserialized.
	/// </summary>
	[MessagePackObject]
	public class BlipForwardedLog : BlipMessageFromService
	{
		public BlipForwardedLog(BlipLogLevel logLevel, DateTime timestamp, string logMessage, string category)
		{
			LogLevel = logLevel;
			Timestamp = timestamp;
			LogMessage = logMessage;
			Category = category;
		}

		[Key(0)]
		public BlipLogLevel LogLevel { get; }

		[Key(1)]
		public DateTime Timestamp { get; }

		[Key(2)]
		public string LogMessage { get; }

		[Key(3)]
		public string Category { get; }
	}

#pragma warning restore CA1812 // Never instantiated; this is just the message set for communications
}
