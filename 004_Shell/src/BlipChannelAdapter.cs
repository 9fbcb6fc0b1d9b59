/*
 * Exposes a BlipClient through the BlipChannelBase shape, passing message sending, the
 * incoming-message stream, the closed check and closing straight to the client. Only
 * SubscribeToState adds logic of its own.
 */
using Obvilin.Service.Shared;
using System;
using System.Collections.Generic;
using System.Net.WebSockets;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;

internal sealed class BlipChannelAdapter : BlipChannelBase
{
    private readonly BlipClient client;

    public BlipChannelAdapter(BlipClient client)
    {
        this.client = client;
    }

    /// <summary>
    /// Runs onOpen whenever the client's state stream reports Open, skipping it once the token is
    /// cancelled; the same token also ends the subscription. Because the handler is an async
    /// lambda, the stream does not wait for onOpen to finish.
    /// </summary>
    public void SubscribeToState(Func<Task> onOpen, CancellationToken token)
    {
        client.CurrentState.Subscribe(async state =>
            {
                if (!token.IsCancellationRequested && state == WebSocketState.Open)
                {
                    await onOpen();
                }
            },
            token);
    }

    public async Task EnqueueMessageAsync(BlipMessageToService message)
    {
        await client.EnqueueMessage(message);
    }

    public IAsyncEnumerable<BlipMessageFromService> GetIncomingMessages()
    {
        return client.IncomingMessages;
    }

    public bool GetIsClosed()
    {
        return client.IsClosed;
    }

    public void Close()
    {
        client.Close();
    }
}
