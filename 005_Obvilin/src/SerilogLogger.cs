using System;
using Microsoft.Extensions.Logging;
using Obvilin.Service.Shared;

/// <summary>
/// A logger whose entries go to the service's log stream, from which they are forwarded to the
/// consoles that follow the log.
/// </summary>
internal sealed class SerilogLogger : ILogger
{
    private readonly string categoryName;
    private readonly BlipLogStream logStream;

    public SerilogLogger(string categoryName, BlipLogStream logStream)
    {
        this.categoryName = categoryName;
        this.logStream = logStream;
    }

    public IDisposable BeginScope<TState>(TState state) where TState : notnull => null;

    public bool IsEnabled(LogLevel logLevel) => logLevel != LogLevel.None;

    public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception exception, Func<TState, Exception, string> formatter)
    {
        if (!IsEnabled(logLevel))
        {
            return;
        }
        string message = formatter(state, exception);
        if (exception != null)
        {
            message += Environment.NewLine + exception;
        }
        logStream.Enqueue(new BlipForwardedLog((BlipLogLevel)logLevel, DateTime.UtcNow, message, categoryName));
    }
}
