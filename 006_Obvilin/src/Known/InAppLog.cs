/*
 * Routes log messages from anywhere in the program through one static handler that the host
 * installs. InAppLogger binds a source name and forwards through LogFrom, which stamps each
 * message with the UTC time it was created. Until SetInAppLogger is given a handler, or after it
 * is given null, messages are silently dropped.
 */
using System;

namespace Obvilin.Known
{
    /// <summary>
    /// Allows clients to log into other logging apparatus accessible
    /// in the same program. Avoids wiring in loggers.
    /// </summary>
    public static class InAppLog
    {
        /// <summary>
        /// There is a single shared handler, so each call to SetInAppLogger replaces the previous
        /// handler instead of adding another one.
        /// </summary>
        private static Action<InAppLogMessage> _messageHandler;
        public static void SetInAppLogger(Action<InAppLogMessage> messageHandler)
        {
            _messageHandler = messageHandler;
        }
        public static void LogFrom(string source, string message)
        {
            _messageHandler?.Invoke(new InAppLogMessage(source, message));
        }
        public static InAppLogger MakeLogger(string source)
        {
            return new InAppLogger(source);
        }
    }

    public class InAppLogger
    {
        public InAppLogger(string source)
        {
            Source = source;
        }
        public string Source { get; }
        public void Log(string message)
        {
            // Once Hush is called, this logger stays silent for good, because nothing resets the
            // flag.
            if (_hushed) return;
            InAppLog.LogFrom(Source, message);
        }
        private bool _hushed;
        public void Hush()
        {
            _hushed = true;
        }
    }

    public class InAppLogMessage
    {
        public InAppLogMessage(string source, string message)
        {
            Source = source;
            Message = message;
            // The timestamp is taken here, so it records when LogFrom built the message rather
            // than when the handler processes it.
            When = DateTime.UtcNow;
        }
        public string Source { get; }
        public string Message { get; }
        public DateTime When { get; }
    }
}
