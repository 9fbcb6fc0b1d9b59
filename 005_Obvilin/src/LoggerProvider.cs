using Microsoft.Extensions.Logging;
using System;

/// <summary>
/// Every logger created shares one log stream.
/// </summary>
public sealed class LoggerProvider : ILoggerProvider, IDisposable
{
    private readonly BlipLogStream _logStream;

    public LoggerProvider(BlipLogStream logStream)
    {
        _logStream = logStream;
    }

    /// <summary>
    /// Nothing to release; the stream is not disposed here.
    /// </summary>
    public void Dispose()
    {
    }

    public ILogger CreateLogger(string categoryName)
    {
        return new SerilogLogger(categoryName, _logStream);
    }
}
