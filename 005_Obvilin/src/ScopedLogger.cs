using System;
using Microsoft.Extensions.Logging;

/// <summary>
/// A logger that puts its category in front of every message and hands it on.
/// </summary>
internal class ScopedLogger : ILogger
{
    private readonly string category;
    private readonly ILogger inner;

    public ScopedLogger(string category, ILogger inner)
    {
        this.category = category;
        this.inner = inner;
    }

    public IDisposable BeginScope<TState>(TState state) where TState : notnull => inner.BeginScope(state);

    public bool IsEnabled(LogLevel logLevel) => inner.IsEnabled(logLevel);

    public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception exception, Func<TState, Exception, string> formatter)
    {
        inner.Log(logLevel, eventId, state, exception, (s, e) => "[" + category + "] " + formatter(s, e));
    }
}
