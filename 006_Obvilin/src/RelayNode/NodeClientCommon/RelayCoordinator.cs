/*
 * Keeps one relay connection flock for the node's current identity and supplies relay access
 * tokens to it. Start subscribes to identity changes. Each change of node ID or account ID cancels
 * the token given to the previous identity. A background task then abandons the old
 * RelayFlockManager, builds a new one and runs server discovery for the identity's account.
 * ExtendToAccountIDs adds further accounts to the current flock, and PollStatus and RequestPing
 * forward to whichever manager is current. A shared lock guards the manager and the set of
 * accounts already extended, while the nested token provider caches one token per
 * authentication-ticket list and signals when a new one must be fetched.
 */
using System;
using System.Collections.Immutable;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using MessagePack;
using Microsoft.Extensions.Logging;
using Obvilin.Backend.Client;
using Obvilin.Service.Shared;

namespace Obvilin.RelayNode.NodeClientCommon
{
    /// <summary>
    /// Coordinates one node instance.
    /// Every instance of a relay client lives in a specific node identity context, one of all possible identity contexts a user creates.
    /// The context sets the account ID the node acts for and to which will then RelayClient connect, or it sets the client to be anonymous.
    ///
    /// RelayCoordinator gets the current node identity context, like 2-tuple (account id, node label), and asks the directory service for a list of (candidate) Relays to connect to,
    /// to determine the best ones, and connect (in descending order) to them.
    /// Each established RelayClient is then a part of a "RelayFlockManager" instance which manages the flock of connections, wich mostly includes ping handling.
    ///
    /// RelayCoordinator also provides with .ShouldReauthenticate signal when the Relay access token has to be refreshed before being used next time.
    ///
    /// The RelayCoordinator is container for RelayFlockManager actually.
    /// </summary>
    class RelayCoordinator<TNodeIdentity, TNodeIdentityCertificates> where TNodeIdentity: INodeIdentity<TNodeIdentityCertificates> where TNodeIdentityCertificates: class, INodeIdentityCertificates
    {
        /// <summary>
        /// Reads the manager under the lock, so an identity switch cannot swap it during the call;
        /// before the first manager exists the caller gets the single dim "not initiated" entry.
        /// </summary>
        public IReadOnlyList<RelayStatus> PollStatus()
        {
            lock (_lock)
            {
                if (_flockManager != null)
                {
                    return _flockManager.PollStatus();
                }
                else
                {
                    return _noCommunicationInitiated;
                }
            }
        }

        /// <summary>
        /// Account IDs already handed to the current flock manager for discovery; guarded by _lock
        /// and cleared whenever a new manager replaces the old one, so each account is discovered
        /// at most once per manager.
        /// </summary>
        private readonly HashSet<Guid> _flockManagerAccountExtended = new HashSet<Guid>();
        static private readonly IReadOnlyList<RelayStatus> _noCommunicationInitiated = new[] { new RelayStatus(RelayStatusColor.Dim, "No Relay connection initiated", null) };

        /// <summary>
        /// Caches one relay access token together with its reuse deadline and the exact ticket list
        /// it was issued for; a ticket-list emission or an explicit call drops the cache and emits
        /// on ShouldReauthenticate.
        /// </summary>
        private class RelayTokenProvider : IRelayTokenProvider
        {
            public RelayTokenProvider(Service.Shared.ICurrentValue<TNodeIdentity> nodeIdentity, Service.Shared.ICurrentValue<IReadOnlyList<Obvilin.RelayCommunicationCommon.AuthenticationTicket>> currentAuthenticationTickets, ILogger logger, int relayVersionOfNode, IObvilinDirectoryService<TNodeIdentity, TNodeIdentityCertificates> directoryService)
            {
                _nodeIdentity = nodeIdentity;
                _currentAuthenticationTickets = currentAuthenticationTickets;
                _logger = logger;
                _relayVersionOfNode = relayVersionOfNode;
                _directoryService = directoryService;

                _compositeDisposable = new System.Reactive.Disposables.CompositeDisposable();
                _shouldReauthenticateObservable = _shouldReauthenticateSubject.AsObservable();

                // The cache is cleared before the signal is sent, so a listener that reacts by
                // calling TryGetToken fetches a new token instead of getting the one issued for
                // the old tickets.
                var d = _currentAuthenticationTickets.Subscribe(tick => {
                    lock (_lock)
                    {
                        _currentSavedResult = null;
                    }

                    _shouldReauthenticateSubject.OnNext(System.Reactive.Unit.Default);
                });
                _compositeDisposable.Add(d);
            }

            public void ReallyShouldReauthenticate()
            {
                lock (_lock)
                {
                    _currentSavedResult = null;
                }

                _shouldReauthenticateSubject.OnNext(System.Reactive.Unit.Default);
            }

            /// <summary>
            /// Returns the cached token while it is within its deadline and was issued for the same
            /// list instance; otherwise it asks the directory service, and returns null when there
            /// is no reply or the reply's flag is false.
            /// </summary>
            public async Task<Byte[]> TryGetToken()
            {
                (byte[], DateTime, IReadOnlyList<Obvilin.RelayCommunicationCommon.AuthenticationTicket>)? savedResult;
                lock (_lock)
                {
                    savedResult = _currentSavedResult;
                }

                var tickets = _currentAuthenticationTickets.Value;

                if (savedResult.HasValue)
                {
                    var unwrapped = savedResult.Value;
                    // The ticket comparison is by reference, so a newly emitted list counts as a
                    // change even if its contents are equal.
                    if (unwrapped.Item2 >= DateTime.UtcNow && object.ReferenceEquals(unwrapped.Item3, _currentAuthenticationTickets.Value))
                    {
                        return unwrapped.Item1;
                    }
                }

                var tuple = await _directoryService.IssueRelayTokenAsync(_nodeIdentity.Value, _relayVersionOfNode, tickets);
                if (tuple != null && tuple.Value.Item1)
                {
                    var wrapped = tuple.Value.Item2;
                    // Only RelayAccessToken and UseTokenBy are read from the unwrapped reply.
                    var unwrapped = Obvilin.RelayCommunicationCommon.EncryptedPayload.UnwrapWithoutVerifyingSignedData<DirectoryNodeIssueRelayTokenSignedDataReplyModel>(wrapped);

                    var retToken = unwrapped.RelayAccessToken;

                    // If the ticket list changed while the request was in flight, the token
                    // fetched with the old list is not cached. A cached token that is still within
                    // its deadline is returned instead, otherwise the whole method runs again with
                    // the new list.
                    bool repeatCall = false;
                    var currentTickets = _currentAuthenticationTickets.Value;
                    lock (_lock)
                    {
                        if (!object.ReferenceEquals(tickets, currentTickets))
                        {
                            savedResult = _currentSavedResult;
                            if (savedResult.HasValue)
                            {
                                var unwrapped2 = savedResult.Value;
                                if (unwrapped2.Item2 >= DateTime.UtcNow)
                                {
                                    // we can give out this value, because the caller does not know of and contradict the last authentication ticket change and we have an even earlier usable value
                                    return unwrapped2.Item1;
                                }
                            }
                            repeatCall = true;
                        }

                        if (!repeatCall)
                        {
                            // Deadline example: a UseTokenBy of 12:00:30 is saved as 12:00:26, so
                            // once DateTime.UtcNow passes 12:00:26 the next call fetches a fresh
                            // token rather than handing out one with under four seconds left.
                            _currentSavedResult = (retToken, unwrapped.UseTokenBy - TimeSpan.FromSeconds(4), tickets);
                        }
                    }
                    if (repeatCall)
                    {
                        // Random.Next(1, 7) yields 1 to 6 milliseconds, since its upper bound is
                        // exclusive, which spreads out concurrent retries before the recursive
                        // call reads the new ticket list.
                        await Task.Delay(TimeSpan.FromMilliseconds(new Random().Next(1, 7)));
                        return await TryGetToken();
                    }

                    return retToken;
                }

                return null;
            }

            public IObservable<System.Reactive.Unit> ShouldReauthenticate { get { return _shouldReauthenticateObservable; } }

            private readonly Service.Shared.ICurrentValue<TNodeIdentity> _nodeIdentity;
            private readonly Service.Shared.ICurrentValue<IReadOnlyList<Obvilin.RelayCommunicationCommon.AuthenticationTicket>> _currentAuthenticationTickets;
            private readonly ILogger _logger;
            private readonly int _relayVersionOfNode;
            private readonly IObvilinDirectoryService<TNodeIdentity, TNodeIdentityCertificates> _directoryService;
            private readonly IObservable<System.Reactive.Unit> _shouldReauthenticateObservable;
            /// <summary>
            /// Synchronize serializes OnNext calls coming from the ticket subscription and from
            /// ReallyShouldReauthenticate, which can run on different threads.
            /// </summary>
            private readonly System.Reactive.Subjects.ISubject<System.Reactive.Unit> _shouldReauthenticateSubject = System.Reactive.Subjects.Subject.Synchronize(new System.Reactive.Subjects.Subject<System.Reactive.Unit>());

            private readonly System.Reactive.Disposables.CompositeDisposable _compositeDisposable;

            private readonly object _lock = new object();
            /// <summary>
            /// Holds the token, the deadline after which it is not reused, and the ticket list
            /// instance used to obtain it; null means there is nothing to reuse.
            /// </summary>
            private (byte[], DateTime, IReadOnlyList<Obvilin.RelayCommunicationCommon.AuthenticationTicket>)? _currentSavedResult;
        }

        private readonly Service.Shared.ICurrentValue<TNodeIdentity> _nodeIdentity;
        private readonly IObvilinDirectoryService<TNodeIdentity, TNodeIdentityCertificates> _directoryService;
        private readonly IRelayCoordinatorDelegate _coordinatorDelegate;
        private readonly INodeKeyContext<TNodeIdentity, TNodeIdentityCertificates> _nodeKeyContext;
        private readonly ILogger _logger;
        private readonly int _relayVersionOfNode;

        private readonly Service.Shared.ICurrentValue<IReadOnlyList<Obvilin.RelayCommunicationCommon.AuthenticationTicket>> _currentAuthenticationTickets;
        /// <summary>
        /// Replaced only under _lock in the Start callback; RequestPing and ExtendToAccountIDs read
        /// it without the lock and copy it to a local first.
        /// </summary>
        private RelayFlockManager<TNodeIdentity, TNodeIdentityCertificates> _flockManager;
        private RelayTokenProvider _relayTokenProvider;

        private readonly object _lock = new object(); // lock for other variables, including synchronized access of the flock manager (for further extending)

        public RelayCoordinator(Service.Shared.ICurrentValue<TNodeIdentity> nodeIdentity, IObvilinDirectoryService<TNodeIdentity, TNodeIdentityCertificates> directoryService, IRelayCoordinatorDelegate coordinatorDelegate, INodeKeyContext<TNodeIdentity, TNodeIdentityCertificates> nodeKeyContext, ILogger logger, int relayVersionOfNode, Service.Shared.ICurrentValue<IReadOnlyList<Obvilin.RelayCommunicationCommon.AuthenticationTicket>> currentAuthenticationTickets)
        {
            _nodeIdentity = nodeIdentity;
            _directoryService = directoryService;
            _coordinatorDelegate = coordinatorDelegate;
            _nodeKeyContext = nodeKeyContext;
            _logger = logger;
            _relayVersionOfNode = relayVersionOfNode;

            _currentAuthenticationTickets = currentAuthenticationTickets;

            // A single provider instance is created here and passed to every flock manager this
            // coordinator creates.
            _relayTokenProvider = new RelayTokenProvider(nodeIdentity, currentAuthenticationTickets, logger, relayVersionOfNode, directoryService);
        }

        public void RequestPing()
        {
            // Copying to a local keeps the null check and the call on the same instance even if
            // the Start callback swaps the field concurrently.
            var fm = _flockManager;
            if (fm != null)
            {
                fm.RequestPing();
            }
        }

        /// <summary>
        /// Acts only when a flock manager exists; IDs passed before that are neither recorded nor
        /// discovered.
        /// </summary>
        public void ExtendToAccountIDs(IEnumerable<Guid> accountIDs)
        {
            var fm = _flockManager;
            if (fm != null)
            {
                var acctIDs = ImmutableList<Guid>.Empty;
                lock (_lock)
                {
                    foreach (var value in accountIDs)
                    {
                        // Add returns false for IDs already present. For example, with {A}
                        // recorded, the input [A, B, B] yields only [B].
                        if (_flockManagerAccountExtended.Add(value))
                        {
                            acctIDs = acctIDs.Add(value);
                        }
                    }
                }
                // The token cache is dropped only when at least one account is new.
                if (!acctIDs.IsEmpty)
                {
                    _relayTokenProvider.ReallyShouldReauthenticate(); // for new communication list
                }
                // Discovery runs on a background task against the manager captured in fm, one
                // account after another, and the caller returns at once.
                _ = Task.Run(async () =>
                {
                    foreach (var acctID in acctIDs)
                    {
                        await fm.DiscoverBestServersAndConnectToBest(acctID);
                    }
                });
            }
        }

        public void Start(CancellationToken cancellationToken)
        {
            _logger.LogInformation("RelayCoordinator.Start");

            // The callback runs once per distinct identity. Its token is cancelled when the next
            // identity arrives or when the Start token is cancelled.
            _startedCoordinator = new StartedCoordinator(this, cancellationToken, withIdentity: (identity, effectiveToken) => {
                _ = Task.Run(async () =>
                {
                    RelayFlockManager<TNodeIdentity, TNodeIdentityCertificates> fm;
                    // The check sits inside the same lock that replaces the manager. A task for an
                    // older identity that runs late therefore cannot overwrite a newer manager,
                    // because the newer identity cancelled the older token before its own callback
                    // ran.
                    lock (_lock)
                    {
                        // A later identity has already taken over, so this one does not replace it.
                        if (effectiveToken.IsCancellationRequested)
                        {
                            return;
                        }
                        if (_flockManager != null)
                        {
                            _logger.LogInformation("drop prior flock manager with identity {prior} for new identity: {identity}", _flockManager.Identity, identity);
                            _flockManager.Abandon();
                        }
                        _logger.LogInformation("start flock manager for identity: {identity}", identity);
                        // Clearing the set lets accounts that were extended on the old manager be
                        // discovered again on the new one.
                        _flockManagerAccountExtended.Clear();
                        _flockManager = new RelayFlockManager<TNodeIdentity, TNodeIdentityCertificates>(identity, _relayTokenProvider, _directoryService, _coordinatorDelegate, _nodeKeyContext, _logger, effectiveToken);
                        fm = _flockManager;
                    }
                    // A null account ID is passed to discovery as it is. Only a real ID is
                    // recorded, so ExtendToAccountIDs does not discover it a second time.
                    var accountID = identity.GetAccountID();
                    if (accountID != null)
                    {
                        var acctID = accountID.GetValueOrDefault();
                        lock (_lock)
                        {
                            _flockManagerAccountExtended.Add(acctID);
                        }
                    }
                    await fm.DiscoverBestServersAndConnectToBest(accountID);
                });
            });
        }

        /// <summary>
        /// Turns the identity stream into one cancellation token per identity and hands each
        /// identity and its token to the coordinator's callback.
        /// </summary>
        private class StartedCoordinator
        {
            public StartedCoordinator(RelayCoordinator<TNodeIdentity, TNodeIdentityCertificates> coordinator, CancellationToken originalToken, Action<TNodeIdentity, CancellationToken> withIdentity)
            {
                _coordinator = coordinator;
                _originalToken = originalToken;

                // Identities with the same NodeID and account ID are skipped, so other identity
                // changes do not restart the flock. The previous source is cancelled before the
                // next callback runs.
                _coordinator._nodeIdentity.AsObservable().DistinctUntilChanged(id => (id.NodeID, id.GetAccountID())).Subscribe(identity => {
                    if (_cancellationTokenSource != null)
                    {
                        _cancellationTokenSource.Cancel();
                    }
                    _cancellationTokenSource = new CancellationTokenSource();

                    // The linked token is cancelled by either the Start token or the next identity
                    // change, whichever comes first.
                    _linkedCancellationTokenSource = CancellationTokenSource.CreateLinkedTokenSource(originalToken, _cancellationTokenSource.Token);
                    withIdentity(identity, _linkedCancellationTokenSource.Token);
                });
            }

            private RelayCoordinator<TNodeIdentity, TNodeIdentityCertificates> _coordinator;
            private CancellationToken _originalToken;
            private CancellationTokenSource _cancellationTokenSource;
            private CancellationTokenSource _linkedCancellationTokenSource;
        }

        /// <summary>
        /// Holds the StartedCoordinator, whose identity subscription is made in its constructor;
        /// nothing else in this class reads the field.
        /// </summary>
        private StartedCoordinator _startedCoordinator;
    }
}
