/*
 * Wraps an ILogger so every formatted message starts with a fixed prefix, while enabled checks and
 * scopes pass straight through to the wrapped logger. The extension methods add the wrapper only
 * for a non-empty prefix.
 */
using System;
using System.Linq;
using Microsoft.Extensions.Logging;

namespace Obvilin.Service.UpdateTrampoline {
    class PrefixedLogger : ILogger {
        private readonly string _prefix;
        private readonly ILogger _loggerImplementation;

        public PrefixedLogger(string prefix, ILogger loggerImplementation) {
            if (String.IsNullOrEmpty(prefix))
                throw new ArgumentException("Prefix can't be null or empty", nameof(prefix));
            // Ensures a separating space: "Updater" becomes "Updater ", while "Updater: " is kept
            // as it is.
            if (!Char.IsWhiteSpace(prefix.Last()))
                prefix += " ";

            _prefix = prefix;
            _loggerImplementation = loggerImplementation;
        }

        public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception exception, Func<TState, Exception, string> formatter) {
            // State and exception are forwarded unchanged; the prefix is added only to the
            // formatted text, when the wrapped logger calls the formatter.
            _loggerImplementation.Log(
                logLevel,
                eventId,
                state,
                exception,
                (zstate, zexception) => {
                    var content = formatter(zstate, zexception);
                    return _prefix + content;
                });
        }

        public bool IsEnabled(LogLevel logLevel) {
            return _loggerImplementation.IsEnabled(logLevel);
        }

        public IDisposable BeginScope<TState>(TState state) {
            return _loggerImplementation.BeginScope(state);
        }
    }

    /// <summary>
    /// Keeps the ILogger&lt;T&gt; category type, so a prefixed logger can still be used where
    /// ILogger&lt;T&gt; is required.
    /// </summary>
    class PrefixedLogger<T> : PrefixedLogger, ILogger<T> {
        public PrefixedLogger(string prefix, ILogger<T> loggerImplementation) : base(prefix, loggerImplementation) {
        }
    }

    static class LoggerPrefixExtensions {
        public static ILogger WithPrefix(this ILogger logger, string prefix) {
            // Returns the original logger for a null or empty prefix, so these extensions never
            // reach the constructor's exception.
            if (String.IsNullOrEmpty(prefix))
                return logger;
            else
                return new PrefixedLogger(prefix, logger);
        }

        public static ILogger<T> WithPrefix<T>(this ILogger<T> logger, string prefix) {
            if (String.IsNullOrEmpty(prefix))
                return logger;
            else
                return new PrefixedLogger<T>(prefix, logger);
        }
    }
}
