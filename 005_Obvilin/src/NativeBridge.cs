/*
 * Connects managed code to native functions exposed through LoadConfig, using MessagePack in both
 * directions. StringFormatter decodes strings into weakly interned instances, so repeated values
 * can share one string. NativeBridge subscribes callbacks to native data messages, routes native
 * log output to a managed callback, and sends batches of ServerMessage items with timing logs.
 * Each Subscription is tied to a CompletionGate: Unsubscribe completes the gate, which runs
 * Dispose to unregister the native callback and makes the data callback drop later messages.
 * Initialize must run before SendBatch, which logs through the stored logger.
 */
using System;
using System.Threading;
using MessagePack;
using MessagePack.Formatters;
using Microsoft.Extensions.Logging;

public sealed class StringFormatter : IMessagePackFormatter<string?>
{
    private const int MaxStackallocSize = 64;

    private const int MaxBufferSize = 4096;

    public string? Deserialize(ref MessagePackReader reader, MessagePackSerializerOptions options)
    {
        // Nil maps to null; every other branch returns an interned string.
        if (reader.TryReadNil())
        {
            return null;
        }
        else
        {
            // Copy taken before TryReadStringSpan advances the reader, so the long-string branch
            // can rewind and read again.
            var copy = reader;
            if (reader.TryReadStringSpan(out var bytes))
            {
                // Spans under 4096 bytes are decoded here into a char buffer sized to the byte
                // count, which is enough because UTF-8 never yields more UTF-16 chars than bytes.
                // Under 64 bytes the buffer lives on the stack, otherwise on the heap.
                if (bytes.Length < MaxBufferSize)
                {
                    if (bytes.Length == 0) return string.Empty;

                    Span<char> buffer = (bytes.Length < MaxStackallocSize)
                        ? stackalloc char[bytes.Length]
                        : new char[bytes.Length];

                    // chars is the decoded length, so only that prefix of the buffer is interned.
                    var chars = System.Text.Encoding.UTF8.GetChars(bytes, buffer);
                    return Microsoft.NET.StringTools.Strings.WeakIntern(buffer.Slice(0, chars));
                }
                else
                {
                    reader = copy; // reset reader
                    return Microsoft.NET.StringTools.Strings.WeakIntern(reader.ReadString());
                }
            }
            else
            {
                // TryReadStringSpan fails when the string is not one contiguous span, so
                // ReadString assembles it instead.
                return Microsoft.NET.StringTools.Strings.WeakIntern(reader.ReadString());
            }
        }
    }

    public void Serialize(ref MessagePackWriter writer, string? value, MessagePackSerializerOptions options)
    {
        // Writing is plain; interning applies only when reading.
        writer.Write(value);
    }
}

public static class NativeBridge
{
    /// <summary>
    /// Static state shared by all calls; syncLogger stays null until Initialize runs.
    /// </summary>
    private static ILogger syncLogger = null!;

    private static string copyPath = null!;

    private static LoadConfig.LogWriter? registeredLogWriter = null;

    private static LoadConfig.LogCloser? registeredLogCloser = null;

    private static readonly object lockObject = new object();

    public static Subscription Subscribe(Action<NetworkEvent> callback)
    {
        // The gate exists before the native callback so the callback can check it; once
        // Unsubscribe completes it, messages still delivered are ignored.
        var cancel = new CompletionGate();
        var pinned = LoadConfig.CreateDataCallback(message =>
        {
            if (cancel.IsCompleted())
            {
                return;
            }

            // Exceptions thrown by the user callback are swallowed here along with deserialization
            // errors.
            try
            {
                var deserialized = MessagePackSerializer.Deserialize<NetworkEvent>(message);
                callback(deserialized);
            }
            catch
            {
                // Ignore corrupt messages.
            }
        });
        // The id returned by registration is stored in the subscription's length field and later
        // used to unregister.
        var id = LoadConfig.RegisterDataCallback(pinned);
        var subscription = new Subscription(in id, cancel, pinned);
        GC.KeepAlive(pinned);
        return subscription;
    }

    public static void RegisterCallbacks(Action<string> callback)
    {
        LoadConfig.LogWriter writer = (message) => callback(message);

        // Static fields keep the delegates handed to native code reachable after this method
        // returns; a second call replaces them.
        registeredLogWriter = writer;
        registeredLogCloser = (message) => callback(message);

        LoadConfig.WriteLogsTo(registeredLogWriter, registeredLogCloser);

        GC.KeepAlive(registeredLogWriter);
        GC.KeepAlive(registeredLogCloser);
    }

    public static byte[] SerializeItems(ServerMessage[] items)
    {
        return MessagePackSerializer.Serialize(items);
    }

    internal static void Initialize(ILogger logger, string path)
    {
        syncLogger = logger;
        copyPath = path;
    }

    internal static void Shutdown()
    {
        if (registeredLogWriter != null) ExpiryScheduler.Keep(registeredLogWriter);
        if (registeredLogCloser != null) ExpiryScheduler.Keep(registeredLogCloser);

        LoadConfig.UnregisterLogWriter(null);
    }

    /// <summary>
    /// Serialization time and item count are logged first. The native send runs under lockObject so
    /// concurrent batches go out one at a time; direct times only the send inside the lock, while u
    /// also includes any wait for the lock.
    /// </summary>
    public static void SendBatch(ServerMessage[] items)
    {
        var b = ElapsedTimer.StartNew();
        var message = SerializeItems(items);
        syncLogger.LogInformation(StringTable.GetPropertyName(-1584604962), b.Elapsed(), items.Length);
        var t = ElapsedTimer.StartNew();
        TimeSpan direct;
        lock (lockObject)
        {
            var z = ElapsedTimer.StartNew();
            LoadConfig.SendMessages(message, new UIntPtr((uint) message.Length));
            direct = z.Elapsed();
        }
        var u = t.Elapsed();
        syncLogger.LogInformation(StringTable.GetPropertyName(-1584605003), direct, u);
    }

    public static void Reset()
    {
        LoadConfig.CollectGarbage();
    }

    /// <summary>
    /// One-shot gate: Register stores an action, or runs it at once if the gate is already
    /// completed. Complete clears the stored action before running it, so a second Complete runs
    /// nothing.
    /// </summary>
    internal sealed class CompletionGate
    {
        private Action? action;

        private bool completed;

        public void Register(Action action)
        {
            if (this.IsCompleted())
            {
                action();
                return;
            }

            this.action = action;
        }

        public void Complete()
        {
            var pending = Volatile.Read(ref this.action);
            this.action = null;
            this.SetCompleted(true);
            if (pending == null)
            {
                return;
            }

            pending();
        }

        public bool IsCompleted()
        {
            return this.completed;
        }

        private void SetCompleted(bool value)
        {
            this.completed = value;
        }
    }

    public sealed class Subscription
    {
        private readonly int length;

        private readonly CompletionGate cancel;

        private readonly LoadConfig.CallbackHandle keepAlive;

        internal Subscription(in int length, CompletionGate cancel, LoadConfig.CallbackHandle keepAlive)
        {
            this.length = length;
            this.cancel = cancel;
            this.keepAlive = keepAlive;
            // Registering Dispose here means Unsubscribe, through Complete, unregisters the native
            // callback, and a repeated Unsubscribe finds no action left to run.
            this.cancel.Register(Dispose);
        }

        /// <summary>
        /// The callback handle goes to ExpiryScheduler.Keep before the id is unregistered.
        /// </summary>
        private void Dispose()
        {
            ExpiryScheduler.Keep(this.keepAlive);
            LoadConfig.UnregisterDataCallback(this.length);
        }

        public void Unsubscribe()
        {
            this.cancel.Complete();
        }
    }
}
