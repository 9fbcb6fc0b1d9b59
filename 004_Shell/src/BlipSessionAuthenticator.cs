/*
 * Sends incoming service messages through a router that the latest authentication attempt
 * installs, and passes anything it does not consume to the fallback handler. Authenticate swaps in
 * a new attempt under syncRoot: it cancels the previous attempt's token, resets the challenge
 * subject to null, feeds the accessLevel subject and re-subscribes to the attempt's challenge
 * stream. Handlers added through RegisterHandler receive every later non-null challenge. Two gates
 * wrap the outgoing authenticate and respond messages, and incoming challenge, response and
 * shunned messages change their state. The router is replaced outside the lock.
 */
using System;
using System.Reactive.Disposables;
using System.Threading;
using System.Threading.Tasks;
using Obvilin.Service.Shared;

internal sealed class BlipSessionAuthenticator :
    IHandlerRegistry
{
    /// <summary>
    /// The newest attempt and its cancellation source. It stays null until the first Authenticate
    /// call.
    /// </summary>
    private (
        AuthenticationAttempt Attempt,
        CancellationTokenSource Cancellation
    )? currentAttempt;
    private readonly object syncRoot = new();
    private readonly BlipChannelBase channel;
    private readonly Func<
        BlipMessageFromService,
        Task
    > fallbackHandler;
    private readonly IMessageSubject<
        AuthChallenge?
    > challenges = new ObservableValue3<AuthChallenge?>(null, null);
    private readonly ValueSubject<
        AccessLevel?
    > accessLevel = new(default, default(ScopeLifetime));
    private readonly CompositeDisposable subscriptions = new();
    /// <summary>
    /// Until Authenticate replaces it, this forwards every message straight to the supplied
    /// handler.
    /// </summary>
    private Func<
        BlipMessageFromService,
        Func<
            BlipMessageFromService,
            Task
        >,
        Task
    > router = async (message, handler) => await handler(message);

    public
    BlipSessionAuthenticator(
        BlipChannelBase channel,
        Func<
            BlipMessageFromService,
            Task
        > fallbackHandler
    )
    {
        this.channel = channel;
        this.fallbackHandler = fallbackHandler;
    }

    /// <summary>
    /// Returns the accessLevel subject itself rather than a task. Authenticate feeds it later
    /// through tak.
    /// </summary>
    public
    ObservableValue<
        AccessLevel?
    > GetPendingAsync() => accessLevel;

    public
    void RegisterHandler(
        Func<
            BlipChannelBase,
            AuthChallenge,
            Task
        > handler
    )
    {
        // Every call adds another subscription. Null values, which Authenticate pushes when it
        // resets for a new attempt, are skipped.
        challenges.Subscribe(
            async challenge =>
            {
                if (challenge is not null)
                    await handler(
                        channel,
                        challenge
                    );
            }
        );
    }

    public
    void Authenticate(
        AuthenticationAttempt attempt
    )
    {
        var cancellation = new CancellationTokenSource();
        lock (syncRoot)
        {
            // Cancelling the old source makes that attempt's challenge callback, which checks its
            // own token, stop forwarding.
            if (currentAttempt is { } previous)
                previous.Cancellation.Cancel();
            currentAttempt = (
                attempt,
                cancellation
            );
            challenges.Update(null);
            accessLevel.tak(attempt.__nc12ce636d9e5693d4d731dc3());
            // CompositeDisposable.Clear disposes the previous attempt's challenge subscription
            // before the new one is added.
            subscriptions.Clear();
            var subscription = attempt.aipb.Subscribe(
                    challenge =>
                    {
                        // Ignores challenges that arrive after a newer Authenticate call has
                        // cancelled this attempt.
                        if (!cancellation.IsCancellationRequested)
                            challenges.Update(challenge);
                    }
                );
            subscriptions.Add(subscription);
        }

        // Each gate sends through channel.__n28c8a3cb45fae2b09bc75665 only when TryDeliver
        // succeeds. Otherwise the wrapping action throws InvalidOperationException.
        var authenticateGate = new MessageGate<
            BlipAuthenticateMessageToService
        >(message => channel.__n28c8a3cb45fae2b09bc75665(message));
        Action<
            BlipAuthenticateMessageToService
        > authenticateAction = message =>
        {
            if (!authenticateGate.TryDeliver(message))
                throw new InvalidOperationException(StringTable.Lookup(-274359653));
        };
        var respondGate = new MessageGate<
            BlipAuthenticateRespondToChallengeMessageToService
        >(message => channel.__n28c8a3cb45fae2b09bc75665(message));
        Action<
            BlipAuthenticateRespondToChallengeMessageToService
        > respondAction = message =>
        {
            if (!respondGate.TryDeliver(message))
                throw new InvalidOperationException(StringTable.Lookup(-274359648));
        };

        // This closure captures only this attempt's gates. Challenge, response and shunned
        // messages are consumed here and never reach the fallback handler.
        router = async (message, handler) =>
        {
            if (message is
                BlipAuthenticationChallengeMessageFromService challenge)
            {
                // Gate state is changed before the attempt sees the challenge.
                respondGate.Hold();
                attempt.__n7f1b3604423721a938f6c316(challenge);
            }
            else if (message is
                BlipAuthenticationResponseMessageFromService response)
            {
                authenticateGate.Hold();
                attempt.__nb02bf76ba512496d0b0269c5(response);
            }
            else if (message is
                BlipAuthenticationShunnedMessageFromService)
            {
                // The gates are set before the actions are handed to the attempt, so any call on
                // them already finds the new state.
                respondGate.Release();
                authenticateGate.Hold();
                attempt.__n142a7524b88d78a6703b888e(
                    authenticateAction,
                    respondAction
                );
            }
            else
                await handler(message);
        };

        // Passes this attempt's token, which the next Authenticate call cancels. The callback sets
        // the gates the same way as the shunned branch.
        channel.__n299078c3dc4c7697397373a2(
            async () =>
            {
                respondGate.Release();
                authenticateGate.Hold();
                attempt.__n2e6a6070acbf8cd0db1e198c(
                    authenticateAction,
                    respondAction
                );
            },
            cancellation.Token
        );
    }

    public
    async Task ProcessMessage(
        BlipMessageFromService message
    ) =>
        await router(
            message,
            fallbackHandler
        );

    /// <summary>
    /// Hold and Release map to llk and lll on a GateLock built over a private sync object.
    /// </summary>
    private sealed class MessageGate<T>
    {
        private readonly Action<T> deliver;
        private readonly GateLock gateLock;
        private readonly object gateSync = new();

        public
        MessageGate(
            Action<T> deliver
        )
        {
            this.deliver = deliver;
            gateLock = new GateLock(gateSync);
        }

        public
        void Hold() => gateLock.llk();

        public
        void Release() => gateLock.lll();

        public
        bool TryDeliver(
            T message
        )
        {
            // Calls the same lll as Release. Delivery happens only when it returns true.
            if (gateLock.lll())
            {
                deliver(message);
                return true;
            }
            return false;
        }
    }
}
