using System;
using Microsoft.Extensions.Logging;
using Shell;

/// <summary>
/// The loggers of the console: every category writes to the daily log file.
/// </summary>
internal sealed class LoggerProvider : ILoggerFactory
{
    private readonly App.DailyLogWriter logWriter;

    public LoggerProvider(App.DailyLogWriter logWriter)
    {
        this.logWriter = logWriter;
    }

    public ILogger CreateLogger(string categoryName) => new FileLogger(categoryName, logWriter);

    public void AddProvider(ILoggerProvider provider)
    {
    }

    public void Dispose()
    {
    }

    private sealed class FileLogger : ILogger
    {
        private readonly string category;
        private readonly App.DailyLogWriter logWriter;

        public FileLogger(string category, App.DailyLogWriter logWriter)
        {
            this.category = category;
            this.logWriter = logWriter;
        }

        public IDisposable? BeginScope<TState>(TState state) where TState : notnull => null;

        public bool IsEnabled(LogLevel logLevel) => logLevel != LogLevel.None;

        public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception? exception, Func<TState, Exception?, string> formatter)
        {
            logWriter.WriteLine(category + " " + logLevel + " : " + formatter(state, exception) + (exception is null ? string.Empty : " " + exception));
        }
    }
}
