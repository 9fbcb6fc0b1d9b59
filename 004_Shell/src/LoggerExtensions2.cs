#nullable enable
using System;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Obvilin.Service.Shared;

internal static class LoggerExtensions2 {
    /// <summary>
    /// The bool is read once, so a later change has no effect. When false, the result is the shared
    /// no-op logger.
    /// </summary>
    public static ILogger<T> WhenEnabled<T>(this ILogger<T> logger, bool enabled) {
        if (enabled) {
            return logger;
        }
        return NullLogger<T>.Instance;
    }

    /// <summary>
    /// The observable value is read on every call, so logging follows the switch at run time.
    /// </summary>
    public static ILogger<T> WhenEnabled<T>(this ILogger<T> logger, ICurrentValue<bool> enabled) {
        return new ConditionalLogger<T>(logger, enabled);
    }

    private sealed class ConditionalLogger<T> : ILogger<T> {
        private readonly ILogger<T> inner;
        private readonly ICurrentValue<bool> enabled;

        public ConditionalLogger(ILogger<T> inner, ICurrentValue<bool> enabled) {
            this.inner = inner;
            this.enabled = enabled;
        }

        public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception? exception, Func<TState, Exception?, string> formatter) {
            if (enabled.Value) {
                inner.Log(logLevel, eventId, state, exception, formatter);
            }
        }

        public bool IsEnabled(LogLevel logLevel) {
            // Both checks are needed so that callers which guard on IsEnabled skip the work of
            // formatting messages while logging is switched off.
            return enabled.Value && inner.IsEnabled(logLevel);
        }

        public IDisposable BeginScope<TState>(TState state) {
            if (enabled.Value) {
                return inner.BeginScope(state);
            }
            // When disabled, a no-op scope is returned so that callers can always dispose the
            // result.
            return NullLogger<T>.Instance.BeginScope(state);
        }
    }
}
