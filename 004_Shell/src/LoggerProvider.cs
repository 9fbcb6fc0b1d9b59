using System;
using Microsoft.Extensions.Logging;
using Shell;

/// <summary>
/// The loggers of the console: every category writes to the daily log file.
/// </summary>
internal sealed class LoggerProvider : ILoggerFactory
{
    private readonly App.AppPaths2 paths;

    public LoggerProvider(App.AppPaths2 paths)
    {
        this.paths = paths;
    }

    public ILogger CreateLogger(string categoryName) => new FileLogger(categoryName, paths);

    public void AddProvider(ILoggerProvider provider)
    {
    }

    public void Dispose()
    {
    }

    private sealed class FileLogger : ILogger
    {
        private readonly string category;
        private readonly App.AppPaths2 paths;

        public FileLogger(string category, App.AppPaths2 paths)
        {
            this.category = category;
            this.paths = paths;
        }

        public IDisposable? BeginScope<TState>(TState state) where TState : notnull => null;

        public bool IsEnabled(LogLevel logLevel) => logLevel != LogLevel.None;

        public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception? exception, Func<TState, Exception?, string> formatter)
        {
            paths.WriteLine(category + " " + logLevel + " : " + formatter(state, exception) + (exception is null ? string.Empty : " " + exception));
        }
    }
}
