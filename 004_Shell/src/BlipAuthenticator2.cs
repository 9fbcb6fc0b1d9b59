/*
 * Runs a session-token authentication exchange with the service. A start stores the send callbacks
 * and waits for the first non-null session in the shared session value. It then sends an
 * authenticate message carrying that session's token as Base64. Each start gets a fresh request id
 * under m_lock, so a session that arrives for an older start is dropped. Service responses update
 * the published permission level, publish the challenge as current credentials when authenticated,
 * and on invalidation emit the pending session id once through InvalidatedRequests.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Obvilin.Service.Shared;

#nullable enable
internal sealed class BlipAuthenticator2 : AuthenticationAttempt
{
    // Fields
    private readonly ObservableValue<ServiceSession?> m_sessions;

    private readonly AuthChallenge m_challenge;

    private Action<BlipAuthenticateMessageToService>? m_authenticate;

    private Action<BlipAuthenticateRespondToChallengeMessageToService>? m_respondToChallenge;

    /// <summary>
    /// Identity id of the session whose token was last sent. An invalidation consumes and clears
    /// it, so each sent session is reported as invalidated at most once.
    /// </summary>
    private Guid? m_pendingSessionId;

    /// <summary>
    /// Id of the latest Start; HandleResponse compares against it to ignore callbacks from
    /// superseded starts.
    /// </summary>
    private Guid m_currentRequestId;

    private readonly object m_lock = new object();

    private readonly CompositeDisposable m_subscriptions = new CompositeDisposable();

    /// <summary>
    /// Replays the invalidated ids seen within the last minute to subscribers that join late.
    /// </summary>
    private readonly ReplaySubject<Guid> m_invalidatedRequests = new ReplaySubject<Guid>(TimeSpan.FromMinutes(1d));

    private readonly ObservableValue3<AuthChallenge?> m_credentials = new ObservableValue3<AuthChallenge?>(null, null);

    private readonly ObservableValue3<AccessLevel?> m_permission = new ObservableValue3<AccessLevel?>(null, null);

    // Constructors
    public BlipAuthenticator2(ObservableValue<ServiceSession?> sessions, AuthChallenge challenge)
    {
        m_sessions = sessions;
        m_challenge = challenge;
    }

    /// <summary>
    /// Same as ReAuthenticate, except that the current credentials are left as they are.
    /// </summary>
    public void Authenticate(Action<BlipAuthenticateMessageToService> authenticate, Action<BlipAuthenticateRespondToChallengeMessageToService> respondToChallenge)
    {
        Start(authenticate, respondToChallenge);
    }

    private void Start(Action<BlipAuthenticateMessageToService> authenticate, Action<BlipAuthenticateRespondToChallengeMessageToService> respondToChallenge)
    {
        lock (m_lock)
        {
            Guid requestId = Guid.NewGuid();
            m_currentRequestId = requestId;
            // Disposes the previous start's pending wait, so only the newest start can send.
            m_subscriptions.Clear();
            m_authenticate = authenticate;
            m_respondToChallenge = respondToChallenge;
            // FirstAsync completes after the first non-null session, so one start sends at most
            // one authenticate message; requestId is captured for this call only.
            IDisposable subscription = m_sessions.AsObservable().FirstAsync(session => session != null).Subscribe(session => HandleResponse(requestId, session!));
            m_subscriptions.Add(subscription);
        }
    }

    private void HandleResponse(Guid requestId, ServiceSession session)
    {
        Action send;
        lock (m_lock)
        {
            if (m_currentRequestId != requestId)
            {
                return;
            }
            // Recorded before sending, so a later invalidation response can name the session this
            // token came from.
            m_pendingSessionId = session.GetIdentity().Id;
            byte[] tokenBytes = session.GetTokenBytes();
            string token = Convert.ToBase64String(tokenBytes);
            Convert.FromBase64String(token);
            // The send is built under the lock but invoked after it is released, so the callback
            // never runs while m_lock is held.
            send = () => m_authenticate!(new BlipAuthenticateMessageToService(StringTable.Lookup(-274359747), token));
        }
        send();
    }

    public void OnChallenge(BlipAuthenticationChallengeMessageFromService message)
    {
    }

    public void OnAuthenticationResponse(BlipAuthenticationResponseMessageFromService message)
    {
        // Permission is updated on every response, before the authenticated and invalidated flags
        // are checked.
        m_permission.Update(message.ActivePermission);
        if (message.Authenticated)
        {
            m_credentials.Update(m_challenge);
        }
        if (message.Invalidated)
        {
            Guid invalidated = Guid.Empty;
            lock (m_lock)
            {
                if (m_pendingSessionId.HasValue)
                {
                    invalidated = m_pendingSessionId.Value;
                    m_pendingSessionId = null;
                }
            }
            // Emits only when a pending session id was taken above, so a repeated invalidation
            // with nothing pending emits nothing.
            if (invalidated != Guid.Empty)
            {
                m_invalidatedRequests.OnNext(invalidated);
            }
        }
    }

    public IObservable<Guid> InvalidatedRequests()
    {
        return m_invalidatedRequests.AsObservable();
    }

    public ObservableValue<AuthChallenge?> CurrentCredentials => m_credentials.AsValue();

    public ObservableValue<AccessLevel?> PermissionState()
    {
        return m_permission.AsValue();
    }

    public void ReAuthenticate(Action<BlipAuthenticateMessageToService> authenticate, Action<BlipAuthenticateRespondToChallengeMessageToService> respondToChallenge)
    {
        // Clearing credentials first means CurrentCredentials reads null until a new authenticated
        // response arrives.
        m_credentials.Update(null);
        Start(authenticate, respondToChallenge);
    }
}
