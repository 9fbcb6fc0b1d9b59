/*
 * Serilog text formatter that writes a prefix of level tag, timestamp and fixed header, hands the
 * message body to an inner formatter, and repeats the prefix on each line of a multi-line message.
 * The line being built and the scratch buffer for the inner output both come from the same
 * StringBuilder pool, and both go back to it when Format completes normally.
 */
using System;
using System.IO;

using Microsoft.Extensions.Logging;

using Microsoft.Extensions.ObjectPool;

using Serilog.Events;
using Serilog.Formatting;
using System.Text;

internal sealed class PooledLogFormatter : ITextFormatter
{
    private readonly ITextFormatter innerFormatter;
    private readonly ObjectPool<StringBuilder> builderPool;

    public PooledLogFormatter(ITextFormatter innerFormatter,
        ObjectPool<StringBuilder> builderPool)
    {
        this.innerFormatter = innerFormatter;
        this.builderPool = builderPool;
    }

    /// <summary>
    /// Trace and Debug share one tag and each other level gets its own; None or any undefined value
    /// throws.
    /// </summary>
    private static string GetLevelTag(LogLevel level) => level switch
    {
        LogLevel.Trace or LogLevel.Debug => StringTable.GetPropertyName(-1584462918),
        LogLevel.Information => StringTable.GetPropertyName(-1584462964),
        LogLevel.Warning => StringTable.GetPropertyName(-1584462970),
        LogLevel.Error => StringTable.GetPropertyName(-1584462952),
        LogLevel.Critical => StringTable.GetPropertyName(-1584462958),
        _ => throw new ArgumentOutOfRangeException(StringTable.GetPropertyName(-1584463004)),
    };

    /// <summary>
    /// Serilog counterpart that uses the same tags, so Verbose and Debug share a tag and Fatal uses
    /// Critical's; an undefined value throws with the level attached.
    /// </summary>
    private static string GetLevelTag(LogEventLevel level) => level switch
    {
        LogEventLevel.Verbose or LogEventLevel.Debug => StringTable.GetPropertyName(-1584462918),
        LogEventLevel.Information => StringTable.GetPropertyName(-1584462964),
        LogEventLevel.Warning => StringTable.GetPropertyName(-1584462970),
        LogEventLevel.Error => StringTable.GetPropertyName(-1584462952),
        LogEventLevel.Fatal => StringTable.GetPropertyName(-1584462958),
        _ => throw new ArgumentOutOfRangeException(StringTable.GetPropertyName(-1584462983), level, null),
    };

    public void Format(Serilog.Events.LogEvent logEvent, TextWriter output)
    {
        StringBuilder line = builderPool.Get();
        // A builder from the pool is not assumed to be empty, so each one is cleared after Get.
        line.Clear();
        string levelTag = GetLevelTag(logEvent.Level);
        line.Append(levelTag);
        line.Append(' ');
        DateTimeOffset timestamp = logEvent.Timestamp;
        line.Append(timestamp.ToString(StringTable.GetPropertyName(-1584546882)));
        line.Append(' ');
        line.Append(StringTable.GetPropertyName(-1584462990));
        line.Append('[');
        // The bracketed field always holds the literal 0.
        line.Append(0);
        line.Append(']');
        line.Append(' ');
        StringBuilder messageBuilder = builderPool.Get();
        messageBuilder.Clear();
        using (StringWriter writer = new(messageBuilder))
        {
            // The inner formatter writes into a second pooled builder through a StringWriter, so
            // its output can be checked for line breaks before it is copied.
            innerFormatter.Format(logEvent, writer);
            string message = messageBuilder.ToString();
            // Goes back to the pool as soon as its text has been copied into message.
            builderPool.Return(messageBuilder);
            // Only Environment.NewLine is looked for; a message that breaks lines some other way
            // takes the single-line path.
            if (message.Contains(Environment.NewLine))
            {
                // Snapshot of the prefix built so far; each line after the first gets a newline
                // and this prefix, so a two-line body "a" and "b" is written as prefix+"a",
                // newline, prefix+"b".
                string prefix = line.ToString();
                bool hasPrevious = false;
                foreach (ReadOnlySpan<char> part in ByteSpanSplitter.SplitLines(message))
                {
                    if (hasPrevious)
                    {
                        line.Append(Environment.NewLine);
                        line.Append(prefix);
                    }
                    line.Append(part);
                    hasPrevious = true;
                }
            }
            else line.Append(message);
        }
        // The terminating newline is added here, so each event reaches output as a single string.
        line.Append(Environment.NewLine);
        output.Write(line.ToString());
        // line goes back to the pool only after its text has been written.
        builderPool.Return(line);
    }
}
