using System;
using System.Linq;
using Obvilin.Service.Shared;

internal sealed class MessageRouter
{
	private readonly Predicate<EndpointDescriptor> canAccessDelegate;
	private readonly Predicate<(EndpointDescriptor, string, Action<BlipMessageFromService>)> canSubscribeDelegate;
	private readonly Predicate<(EndpointDescriptor, string, bool)> canUpdateDelegate;

	private readonly Predicate<EndpointDescriptor> canReadDelegate;
	private readonly Predicate<EndpointDescriptor> canWriteDelegate;
	private readonly Action resetCallback;

	private readonly BlipHandler[] handlers;

	public MessageRouter(
		Predicate<EndpointDescriptor> canAccess,
		Predicate<(EndpointDescriptor, string, Action<BlipMessageFromService>)> canSubscribe,
		Predicate<(EndpointDescriptor, string, bool)> canUpdate,
		Predicate<EndpointDescriptor> canRead,
		Predicate<EndpointDescriptor> canWrite,
		Action resetCallback,
		params BlipHandler[] handlers)
	{
		this.canAccessDelegate = canAccess;
		this.canSubscribeDelegate = canSubscribe;
		this.canUpdateDelegate = canUpdate;

		this.canReadDelegate = canRead;
		this.canWriteDelegate = canWrite;
		this.resetCallback = resetCallback;

		// Handlers with a null BlipMessageType are excluded, so any number of them may be
		// registered.
		var blipMessageHandlersByTargetType = handlers.
			Where(x => x.BlipMessageType != null).
			GroupBy(x => x.BlipMessageType).
			Where(x => x.Count() > 1);
		// Duplicates are rejected at construction so each message type maps to at most one
		// handler.
		if (blipMessageHandlersByTargetType.Any())
		{
			// The message lists each duplicated type with its count, for example "Foo x2".
			throw new ArgumentException(
				"More than one handler found for BlipMessage: " +
				string.Join(", ", blipMessageHandlersByTargetType.Select(x => string.Format("{0} x{1}", x.Key, x.Count()))));
		}

		this.handlers = handlers;
	}

	public void Dispatch(EndpointDescriptor endpoint, BlipMessageToService message, Action<BlipMessageFromService> respond, MessageContext context)
	{
		// Try and find something that can handle this message
		// We actually look up via the concrete type
		foreach (BlipHandler handler in this.handlers)
		{
			// Matching uses the concrete runtime type, and handlers are tried in array order; only
			// the first match runs.
			if (handler.CanHandle(message.GetType()))
			{
				handler.HandleBlipMessage(message, endpoint, respond, context);
				// Stop after the first handler; a message no handler accepts is silently dropped.
				break;
			}
		}
	}

	public bool IsAccessible(EndpointDescriptor endpoint)
	{
		return this.canAccessDelegate(endpoint);
	}

	public bool CanSubscribe(EndpointDescriptor endpoint, string remotePath, Action<BlipMessageFromService> respond)
	{
		// The three arguments are packed into one tuple because the stored delegate is a
		// single-argument predicate.
		return this.canSubscribeDelegate((endpoint, remotePath, respond));
	}

	public bool CanUpdate(EndpointDescriptor endpoint, string remotePath, bool isDirectory)
	{
		return this.canUpdateDelegate((endpoint, remotePath, isDirectory));
	}

	public bool CanRead(EndpointDescriptor endpoint)
	{
		return this.canReadDelegate(endpoint);
	}

	public bool CanWrite(EndpointDescriptor endpoint)
	{
		return this.canWriteDelegate(endpoint);
	}

	public void Reset()
	{
		this.resetCallback();
	}
}
