/*
 * Turns raw MessagePack frames from a channel into TBase messages and passes each to one handler.
 * It also holds two bindings for the subtypes TFirst and TSecond, reachable through getters or
 * deconstruction. Nothing flows until Subscribe registers the callback with the channel.
 */
using System;
using System.Threading.Tasks;
using MessagePack;

public sealed class MessageDispatcher<TBase, TFirst, TSecond>
	where TBase : class
	where TFirst : class, TBase
	where TSecond : class, TBase
{
	private readonly MessageChannel _channel;
	private readonly IMessageHandler<TBase> _handler;
	private readonly MessageBinding<TBase, TFirst> _firstBinding;
	private readonly MessageBinding<TBase, TSecond> _secondBinding;

	public MessageDispatcher(
		MessageChannel channel,
		IMessageHandler<TBase> handler,
		MessageBinding<TBase, TFirst> firstBinding,
		MessageBinding<TBase, TSecond> secondBinding)
	{
		this._channel = channel;
		this._handler = handler;

		this._firstBinding = firstBinding;
		this._secondBinding = secondBinding;
	}

	/// <summary>
	/// Lets callers write var (d, first, second) = dispatcher to get the dispatcher and both
	/// bindings at once.
	/// </summary>
	public void Deconstruct(out MessageDispatcher<TBase, TFirst, TSecond> dispatcher, out MessageBinding<TBase, TFirst> firstBinding, out MessageBinding<TBase, TSecond> secondBinding)
	{
		dispatcher = this;
		firstBinding = this.GetFirstBinding();
		secondBinding = this.GetSecondBinding();
	}

	public MessageBinding<TBase, TFirst> GetFirstBinding() => this._firstBinding;

	public MessageBinding<TBase, TSecond> GetSecondBinding() => this._secondBinding;

	public void Subscribe()
	{
		this._channel.Subscribe(this.OnMessageAsync);
	}

	private async Task OnMessageAsync(Memory<byte> memory, CastOptions options)
	{
		// The frame is always deserialized as TBase, and the two bindings are not consulted on
		// this path.
		var message = MessagePackSerializer.Deserialize<TBase>(memory);
		await this._handler.HandleAsync(message, options);
	}
}
