using System;
using Obvilin.Service.Shared;

/// <summary>
/// Handles one kind of message a client sends to the service. A handler with no message type
/// handles nothing.
/// </summary>
internal abstract class BlipHandler
{
    public abstract Type BlipMessageType { get; }

    public bool CanHandle(Type messageType) => BlipMessageType != null && BlipMessageType.IsAssignableFrom(messageType);

    public abstract void HandleBlipMessage(BlipMessageToService message, EndpointDescriptor endpoint, Action<BlipMessageFromService> respond, MessageContext context);

    /// <summary>
    /// A handler that passes messages of type TMessage to the given action.
    /// </summary>
    public static BlipHandler For<TMessage>(Action<TMessage, EndpointDescriptor, Action<BlipMessageFromService>, MessageContext> handle)
        where TMessage : BlipMessageToService
    {
        return new Typed<TMessage>(handle);
    }

    private sealed class Typed<TMessage> : BlipHandler
        where TMessage : BlipMessageToService
    {
        private readonly Action<TMessage, EndpointDescriptor, Action<BlipMessageFromService>, MessageContext> handle;

        public Typed(Action<TMessage, EndpointDescriptor, Action<BlipMessageFromService>, MessageContext> handle)
        {
            this.handle = handle;
        }

        public override Type BlipMessageType => typeof(TMessage);

        public override void HandleBlipMessage(BlipMessageToService message, EndpointDescriptor endpoint, Action<BlipMessageFromService> respond, MessageContext context)
        {
            handle((TMessage)message, endpoint, respond, context);
        }
    }
}

/// <summary>
/// Base of handlers that take no message of their own.
/// </summary>
internal abstract class MessageHandler : BlipHandler
{
    public override Type BlipMessageType => null;

    public override void HandleBlipMessage(BlipMessageToService message, EndpointDescriptor endpoint, Action<BlipMessageFromService> respond, MessageContext context)
    {
    }
}

/// <summary>
/// The connection a message arrived on.
/// </summary>
internal sealed class MessageContext
{
    private readonly Guid connectionId;

    public MessageContext(Guid connectionId)
    {
        this.connectionId = connectionId;
    }

    public Guid GetConnectionId() => connectionId;
}
