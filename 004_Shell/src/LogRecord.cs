/*
 * Holds a log entry: its source, its message, and the UTC time it was created.
 */
using System;

public sealed class LogRecord
{
	public LogRecord(string source, string message)
	{
		this.Source = source;
		this.Message = message;
		time_stamp = DateTime.UtcNow;
	}

	public string Source { get; }
	public string Message { get; }

	public DateTime GetCreatedUtc() =>
		this.time_stamp;

	private readonly DateTime time_stamp;
}
