#nullable enable
using System;
using System.Reactive.Linq;
using Obvilin.Service.Shared;

/// <summary>
/// Minimal sign-in: it sends one authenticate message at start and ignores challenges. It treats
/// the service's response as final.
/// </summary>
internal sealed class BlipAuthenticator3 : AuthenticationAttempt {
    private Action<BlipAuthenticateMessageToService>? authenticate;
    private Action<BlipAuthenticateRespondToChallengeMessageToService>? respondToChallenge;
    /// <summary>
    /// The session starts as a placeholder session rather than null. Restart sets it to null, so
    /// observers must handle both cases.
    /// </summary>
    private readonly ObservableValue3<AuthChallenge?> session = new ObservableValue3<AuthChallenge?>(NullSession.GetInstance(), null);
    private readonly ObservableValue3<AccessLevel?> activePermission = new ObservableValue3<AccessLevel?>(null, null);
    /// <summary>
    /// Never emits, so subscribers never see a disconnect from this authenticator.
    /// </summary>
    private readonly IObservable<Guid> disconnects = Observable.Never<Guid>();

    public void Start(Action<BlipAuthenticateMessageToService> authenticate, Action<BlipAuthenticateRespondToChallengeMessageToService> respondToChallenge) {
        Begin(authenticate, respondToChallenge);
    }

    /// <summary>
    /// The callbacks are stored before sending, so they are already set when the service replies.
    /// </summary>
    private void Begin(Action<BlipAuthenticateMessageToService> authenticate, Action<BlipAuthenticateRespondToChallengeMessageToService> respondToChallenge) {
        this.authenticate = authenticate;
        this.respondToChallenge = respondToChallenge;
        this.authenticate(new BlipAuthenticateMessageToService(StringTable.Lookup(-274359702), string.Empty));
    }

    /// <summary>
    /// Challenges are deliberately ignored, and respondToChallenge is never invoked.
    /// </summary>
    public void HandleChallenge(BlipAuthenticationChallengeMessageFromService message) {
    }

    public void HandleResponse(BlipAuthenticationResponseMessageFromService message) {
        // The permission is published even when authentication failed. The session changes only on
        // success.
        activePermission.Update(message.ActivePermission);
        if (message.Authenticated) {
            session.Update(IdentityState.GetInstance());
        }
    }

    public ObservableValue<AuthChallenge?> Session {
        get {
            return session.AsObservable();
        }
    }

    public ObservableValue<AccessLevel?> GetActivePermission() {
        return activePermission.AsObservable();
    }

    public void Restart(Action<BlipAuthenticateMessageToService> authenticate, Action<BlipAuthenticateRespondToChallengeMessageToService> respondToChallenge) {
        // The session is cleared before re-authenticating, so observers see the signed-out state
        // before any new response arrives.
        session.Update(null);
        Begin(authenticate, respondToChallenge);
    }

    public IObservable<Guid> GetDisconnects() {
        return disconnects;
    }

    /// <summary>
    /// Placeholder session with no records and state None.
    /// </summary>
    private sealed class NullSession : AuthChallenge {
        private static readonly NullSession instance = new NullSession();

        private NullSession() {
        }

        public static NullSession GetInstance() {
            return instance;
        }

        public DefaultMarker GetState() {
            return DefaultMarker.None;
        }

        public (Guid, string, string)? FullRecord {
            get {
                return null;
            }
        }

        public (Guid, string)? ShortRecord {
            get {
                return null;
            }
        }
    }
}
