using System;
using System.Collections.Generic;
using System.Threading.Tasks;

/// <summary>
/// A source of raw message bytes; every subscribed callback receives each message.
/// </summary>
public sealed class MessageChannel
{
    private readonly List<Func<Memory<byte>, CastOptions, Task>> callbacks = new List<Func<Memory<byte>, CastOptions, Task>>();

    public void Subscribe(Func<Memory<byte>, CastOptions, Task> callback)
    {
        lock (callbacks)
        {
            callbacks.Add(callback);
        }
    }
}

/// <summary>
/// Handles decoded messages of one base type.
/// </summary>
public interface IMessageHandler<TBase>
{
    Task HandleAsync(TBase message, CastOptions options);
}

/// <summary>
/// Options that travel with a message to its handler.
/// </summary>
public sealed class CastOptions
{
}

/// <summary>
/// Ties a message type to the base type it is decoded as.
/// </summary>
public sealed class MessageBinding<TBase, TMessage> where TMessage : class, TBase
{
}
