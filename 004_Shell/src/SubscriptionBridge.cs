using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Obvilin.Service.Shared;

internal sealed class SubscriptionBridge {
	public SubscriptionBridge()
	{
	}

	/// <summary>
	/// Login attempts from the policy go to the authenticator. Service messages are pumped into it
	/// only when a session key exists.
	/// </summary>
	public static IHandlerRegistry CreateBridge(SessionPolicy policy, BlipChannelBase channel)
	{
		SubscriptionContext context = new SubscriptionContext();
		context.source	= channel;
		context.sink	= new BlipSessionAuthenticator(context.source, policy.SessionKey);
		policy.Attempts.Subscribe(context.OnItem);
		if (policy?.SessionKey != null) {
			// The read loop runs in the background, so the registry is returned without waiting
			// for the channel to close.
			System.Threading.Tasks.Task.Run(context.RunAsync);
		}
		return context.sink;
	}

	public static void ForwardAll(IHandlerRegistry registry, Action<AuthChallenge> handler)
	{
		SubscriptionSender sender = new SubscriptionSender();
		sender.handler = handler;
		registry.RegisterHandler(sender.SendSubscriptionsAsync);
	}

	private sealed class SubscriptionContext {
		public BlipSessionAuthenticator sink;

		public BlipChannelBase source;

		public SubscriptionContext()
		{
		}

		/// <summary>
		/// Null attempts are dropped rather than passed to the authenticator.
		/// </summary>
		internal void OnItem(AuthenticationAttempt attempt)
		{
			if (attempt != null) {
				sink.Authenticate(attempt);
			}
		}

		/// <summary>
		/// Messages are processed one at a time, in arrival order. Each is awaited before the next
		/// is read, until the stream ends.
		/// </summary>
		internal async Task RunAsync()
		{
			await using IAsyncEnumerator<BlipMessageFromService> enumerator = source.ReadMessagesAsync().GetAsyncEnumerator(default);
			while (await enumerator.MoveNextAsync()) {
				await sink.ProcessMessage(enumerator.Current);
			}
		}
	}

	private sealed class SubscriptionSender {
		public Action<AuthChallenge> handler;

		public SubscriptionSender()
		{
		}

		/// <summary>
		/// The handler sees the challenge before anything is sent. The Metric subscription is
		/// always requested before Observation.
		/// </summary>
		internal async Task SendSubscriptionsAsync(BlipChannelBase client, AuthChallenge message)
		{
			handler(message);
			await client.SendAsync(new BlipSubscribeToMessageToService(BlipSubscribeToMessageToServiceSubscriptionType.Metric));
			await client.SendAsync(new BlipSubscribeToMessageToService(BlipSubscribeToMessageToServiceSubscriptionType.Observation));
		}
	}
}
