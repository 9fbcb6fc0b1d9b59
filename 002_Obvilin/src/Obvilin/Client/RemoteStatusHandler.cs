/*
 * Runs this client's Remote Status feature: registers the machine with the backend, keeps a relay
 * connection open, and answers requests that reach it through that relay. Start reads the live
 * settings and either establishes the connection or, when the feature is off, unregisters the
 * client. Establishing uses a machine certificate. A newly generated certificate leads to
 * registration; an existing one leads to reloading the known access clients, and if that reload is
 * refused once, the certificate is dropped and the client registers again. Once the backend
 * accepts the client, SetUpRemoteStatusLink builds the RelayLink and the section subscription
 * manager. Later relay messages are routed by runtime type to handlers that first check the
 * sending node against the access-client table.
 */
namespace Obvilin.Client
{
    using static Obvilin.BackendTypes.Requests;
    using Obvilin.ClientCommon;
    using Obvilin.ClientCommon.Core;
    using Constants = Obvilin.Client.Core.Constants;
    using Obvilin.ClientCommon.WPF;
    using Obvilin.Common;
    using Obvilin.Common.BackendTypes;
    using Obvilin.RemoteStatus.Common.Communication;
    using Obvilin.Client.Core;

    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Collections.Immutable;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Reactive;
    using System.Reactive.Disposables;
    using System.Reactive.Linq;
    using System.Reactive.Threading.Tasks;
    using System.Reflection;
    using System.Security.Cryptography;
    using System.Security.Cryptography.X509Certificates;
    using System.Threading;
    using System.Threading.Tasks;

/// <summary>
/// Receives relay messages from remote nodes and from the account, and supplies signature keys for
/// access clients. Backend replies arrive in task continuations, so fields such as the
/// access-client table and the relay link are replaced from other threads after construction.
/// </summary>
public class RemoteStatusHandler : RelayLink.IRelayMessageRecipient
{
    public Universe Universe
    {
        get { return _universe; }
    }

    public X509Certificate2 RemoteStatusCertificate
    {
        get { return _remoteStatusCertificate; }
    }

    public Guid KnownRemoteStatusAccountID
    {
        get { return _knownRemoteStatusAccountID; }
    }

    public Guid KnownNodeID
    {
        get { return _knownNodeID; }
    }

    /// <summary>
    /// This is the state version for the Remote Status features.
    ///
    /// Increment this number if there is state to be stored off this client that could/should be different,
    /// whenever the RemoteStatus features change region, version to connect to, or similar. Other times this state
    /// might need to be updated include if the subscriptions manager start supporting client refreshes or similar,
    /// it hasn't yet.
    /// </summary>
    private const string currentStateVersion = "3";

    /// <summary>
    /// Shared environment for the whole handler. It supplies settings storage, server
    /// communication, service events, and the pardon and settings-export services.
    /// </summary>
    private Universe _universe;
    private readonly CompositeDisposable _relayUseDisposables = new CompositeDisposable();
    /// <summary>
    /// Last connection state seen by RelayConnectedChanged. It is compared with each new
    /// notification so that a repeated "connected" does not resend the status.
    /// </summary>
    private bool _relayIsConnected = false;
    /// <summary>
    /// Bumped on every fresh connect. A continuation started for an older connection compares its
    /// captured value with this one and gives up if they differ.
    /// </summary>
    private int _relayIsConnectedGeneration = 0;
    private readonly ConcurrentDictionary<string, bool> _checkedAccessClients = new ConcurrentDictionary<string, bool>();
    private RemoteStatusAvailableAccessClient_v1[] _lastKnownAccessClients;
    /// <summary>
    /// Cancelled only by WhenGoingDown. It is linked with the constructor's token below, so relay
    /// work stops on either signal.
    /// </summary>
    private CancellationTokenSource _cancellationTokenSourceForRelay;
    private CancellationTokenSource _cancellationLinkedTokenSourceForRelay;
    private CancellationToken _cancellationTokenForRelay;

    private X509Certificate2 _remoteStatusCertificate;

    private Guid _knownRemoteStatusAccountID;
    private Guid _knownNodeID;

    private RelayLink _relayLink;
    private CancellationToken _cancellationToken;

    /// <summary>
    /// Maps an access-client ID to its node wrapper. SetKnownAccessClients swaps in a whole new
    /// dictionary rather than editing this one, so a reader always sees a complete table.
    /// </summary>
    private Dictionary<Guid, RelayLinkNode> _relayLinkNodes = new Dictionary<Guid, RelayLinkNode>();

    /// <summary>
    /// Node wrapper that takes the access client's ID and certificate public key at construction
    /// and hands them to the relay layer.
    /// </summary>
    private class RelayLinkNode : IRelayLinkNode
    {
        public RelayLinkNode(RemoteStatusAvailableAccessClient_v1 remoteStatusAvailableAccessClientV1)
        {
            _nodeID = remoteStatusAvailableAccessClientV1.RemoteStatusAccessClientID;
            _publicKey = remoteStatusAvailableAccessClientV1.CertificatePublicKey;
        }

        private Guid _nodeID;
        private string _publicKey;

        public Guid NodeID
        {
            get { return _nodeID; }
        }

        public string PublicKey
        {
            get { return _publicKey; }
        }
    }

    /// <summary>
    /// Parsed RSA keys, keyed by the hex public-key string, so each distinct key is decoded only
    /// once and then reused.
    /// </summary>
    private readonly ConcurrentDictionary<string, RSACryptoServiceProvider> _cachedPublicKeys = new ConcurrentDictionary<string, RSACryptoServiceProvider>();

    private RemoteStatusSectionedValueProvider _remoteStatusSectionedValueProvider;

    private RemoteStatusRelaySectionSubscriptionManager _sectionSubscriptionManager;

    /// <summary>
    /// Assembly version string, computed on first use and then reused by every GetBaseModel call.
    /// </summary>
    private static readonly Lazy<string> _clientVersionLazy = new Lazy<string>(
        () => Assembly.GetExecutingAssembly().GetName().Version.ToString());

    /// <summary>
    /// Both service-event subscriptions are made here, before Start, so a shutdown or RTT request
    /// can arrive at any time. TriggerRTT ignores requests until a relay link exists.
    /// </summary>
    public RemoteStatusHandler(Universe universe, CancellationToken cancellationToken)
    {
        _universe = universe;
        _cancellationToken = cancellationToken;
        _universe.ServiceEventsSubscriber.SubscribeToEvent(this.WhenGoingDown, "GoingDown");
        _universe.ServiceEventsSubscriber.SubscribeToEvent(HandleShouldTriggerRTT, "RemoteStatusTriggerRTT");
        _remoteStatusSectionedValueProvider = new RemoteStatusSectionedValueProvider(universe, cancellationToken);
        _cancellationTokenSourceForRelay = new CancellationTokenSource();
        // The relay token is cancelled when either the caller's token is cancelled or the
        // GoingDown event calls Cancel on the private source.
        _cancellationLinkedTokenSourceForRelay = CancellationTokenSource.CreateLinkedTokenSource(
            _cancellationTokenSourceForRelay.Token, cancellationToken);
        _cancellationTokenForRelay = _cancellationLinkedTokenSourceForRelay.Token;
    }

    void HandleShouldTriggerRTT(ServiceEvent[] obj)
    {
        this.TriggerRTT();
    }

    /// <summary>
    /// Does nothing until SetUpRemoteStatusLink has created a relay link, which happens only after
    /// the backend accepts the client.
    /// </summary>
    private void TriggerRTT()
    {
        if (_relayLink != null)
        {
            _relayLink.SendRTTMessage();
        }
    }

    /// <summary>
    /// Cancels only the relay-specific source. The caller's own token is left alone, and the linked
    /// relay token follows from this cancellation.
    /// </summary>
    private void WhenGoingDown(ServiceEvent[] obj)
    {
        _cancellationTokenSourceForRelay.Cancel();
    }

    /// <summary>
    /// Returns a null certificate if not found. Specify onlyExisting=true to avoid creating one if nonexisting.
    /// </summary>
    /// <param name="settings">Settings. If onlyExisting is false, will update settings if generating one.</param>
    /// <param name="onlyExisting">If true, doesn't generate one if none existing.</param>
    /// <returns>existing or generated/stored certificate</returns>
    private Tuple<X509Certificate2, bool> GetRemoteStatusCertificate(SettingsLive settings, bool onlyExisting)
    {
        // Returns the tuple (certificate, isNew). isNew is true only when this call generated and
        // stored a new certificate, and the caller uses that flag to choose between registering
        // and reloading.
        string thumbprint = settings.RemoteStatusEstablishedCertificateThumbprint;
        X509Certificate2 foundCertificate = null;
        // A blank thumbprint skips the store lookup, so control falls straight into the generate
        // or return-null branch below.
        if (!string.IsNullOrWhiteSpace(thumbprint))
        {
            wLog2.Log(string.Format("Retrieve Remote Status certificate with thumbprint {0} from machine certificate store", thumbprint), LoggerSeverities.Debug);

            var storeMy = new X509Store(StoreName.My, StoreLocation.LocalMachine);
            try
            {
                storeMy.Open(OpenFlags.ReadOnly);
                var found = storeMy.Certificates.Find(X509FindType.FindByThumbprint, thumbprint, false);
                wLog2.Log(string.Format("Found {0} certificate{1} with thumbprint {2}", found.Count, found.Count == 1 ? "" : "s", thumbprint), LoggerSeverities.Debug);
                if (found.Count > 0)
                {
                    // Several certificates can share a thumbprint. The first one that has a
                    // private key wins; copies without a private key are skipped, because this
                    // client signs its requests with the certificate.
                    foreach (var cert in found)
                    {
                        if (!cert.HasPrivateKey)
                        {
                            continue;
                        }

                        foundCertificate = cert;
                        wLog2.Log(string.Format("Found certificate with private key"), LoggerSeverities.Debug);
                        break;
                    }
                }
            }
            finally
            {
                storeMy.Close();
            }
        }
        if (foundCertificate == null)
        {
            // The existence checks in Start use this path. They must not create a certificate as a
            // side effect, so they get (null, false).
            if (onlyExisting)
            {
                return new Tuple<X509Certificate2, bool>(null, false);
            }

            wLog2.Log(string.Format("No existing Remote Status certificate... generate one"), LoggerSeverities.Debug);

            // The new self-signed certificate is issued for the local host name and is stored in
            // the LocalMachine "My" store, the same store the lookup above searches.
            var hostname = Dns.GetHostName();
            var bundle = SelfSignedCertificateFactory.CreateCertificate(hostname);
            thumbprint = bundle.GetThumbprint();
            wLog2.Log(string.Format("Generated Remote Status certificate with thumbprint {0} and public key {1}", thumbprint, bundle.GetPublicKeyHash()), LoggerSeverities.Debug);

            var storeMy = new X509Store(StoreName.My, StoreLocation.LocalMachine);
            try
            {
                storeMy.Open(OpenFlags.ReadWrite);
                storeMy.Add(bundle.GetX509Certificate());
                wLog2.Log(string.Format("Added to machine certificate store"), LoggerSeverities.Debug);
            }
            finally
            {
                storeMy.Close();
            }

            // Saving the thumbprint makes the next call find this certificate in the store instead
            // of generating another one.
            settings.RemoteStatusEstablishedCertificateThumbprint = thumbprint;
            return new Tuple<X509Certificate2, bool>(bundle.GetX509Certificate(), true);
        }
        else
        {
            return new Tuple<X509Certificate2, bool>(foundCertificate, false);
        }
    }

    public void Start()
    {
        // SettingsLive is handed down to every later step, and certificate and registration
        // results are written back through it.
        SettingsLive settings = new SettingsLive(_universe.RepositoryFactory);

        wLog2.Log(string.Format("Should start remote status handler? {0}", settings.RemoteStatusEnabled), LoggerSeverities.Debug);

            if (settings.RemoteStatusEnabled)
        {
            // Returns before SetRemoteStatusRelayActive is called, so on this platform the relay
            // is never marked either active or inactive.
            if (Constants.IsInWindowsServer2003Mode)
            {
                wLog2.Log(string.Format("Windows Server 2003 cannot use Remote Status."), LoggerSeverities.Emergency);
                // Just exit
                return;
            }

            _universe.SetRemoteStatusRelayActive(null, true);

            var currentAuthority = _universe.ServerCommunication.ServerEndpointAuthority;

            var lastKnownSetupWith = settings.RemoteStatusConnectedAuthority;
            var lastKnownStateVersion = settings.RemoteStatusStateVersion;

            // Joins authority and state version into one key, for example "X+3" now against "X+2"
            // stored. Any difference in either part, including an empty stored authority on first
            // run, resets the certificate state.
            string parameter1 = currentAuthority + "+" + currentStateVersion;
            string parameter2 = lastKnownSetupWith + "+" + lastKnownStateVersion;
            if (parameter1 != parameter2)
            {
                if (!string.IsNullOrWhiteSpace(lastKnownSetupWith))
                {
                    wLog2.Log(string.Format("Last ran against another authority ({0}) but current authority is {1} OR state version is different; remove certificate if exists to reset state", lastKnownSetupWith,
                            currentAuthority), LoggerSeverities.Debug);
                }
                else
                {
                    wLog2.Log(string.Format("Missing authority info (current authority is {0}); remove current certificate if exists to reset state", currentAuthority), LoggerSeverities.Debug);
                }

                // Looks for the certificate with onlyExisting set, so the reset never creates one.
                // The stored thumbprint is cleared and the certificate is removed, which makes
                // EstablishRemoteStatusConnection generate a fresh one and register it.
                var certFindResult = this.GetRemoteStatusCertificate(settings, true);
                var certFound = certFindResult.Item1;
                if (certFound != null)
                {
                    settings.RemoteStatusEstablishedCertificateThumbprint = null;
                    string certTP = certFound.Thumbprint;
                    var storeMy = new X509Store(StoreName.My, StoreLocation.LocalMachine);
                    try
                    {
                        storeMy.Open(OpenFlags.ReadWrite);
                        storeMy.Remove(certFound);
                        wLog2.Log(
                                string.Format("Removed certificate with thumbprint {0} from machine certificate store" +
                                        " due to authority change", certTP), LoggerSeverities.Debug);
                    }
                    finally
                    {
                        storeMy.Close();
                    }
                }
                // The new authority and state version are written only after the reset, so the
                // same reset is not repeated on the next start.
                settings.RemoteStatusConnectedAuthority = currentAuthority;
                settings.RemoteStatusStateVersion = currentStateVersion;
            }

            // Passing firstTry=true allows one re-registration if the backend no longer recognises
            // the existing certificate.
            EstablishRemoteStatusConnection(settings, true);
        }
        else
        {
            _universe.SetRemoteStatusRelayActive(null, false);
            // Disable: if we've enabled it, disable it.
            var availableThumbprint = settings.RemoteStatusEstablishedCertificateThumbprint;
            // A thumbprint still in the settings means this client was registered earlier. The
            // backend is asked to disable it, using the stored certificate to authenticate the
            // request.
            if (!string.IsNullOrWhiteSpace(availableThumbprint))
            {
                wLog2.Log(string.Format("Remote Status is not enabled but certificate thumbprint {0} remains; disable if certificate still exists", availableThumbprint), LoggerSeverities.Emergency);
                var certificateTuple = GetRemoteStatusCertificate(settings, true);
                X509Certificate2 certificate = certificateTuple == null ? null : certificateTuple.Item1;
                if (certificate != null)
                {
                    wLog2.Log(string.Format("Certificate exists, disable"), LoggerSeverities.Emergency);
                    var baseModel = this.GetBaseModel();

                    // Runs without waiting, so Start returns before the backend replies. Whatever
                    // happens is handled in the continuation below.
                    var clientRegisteredResultTask = RemoteStatus.DisableClient_v1Async(_universe.ServerCommunication.ServerEndpoint, new RemoteStatusClientDisableJson_v1()
                    {
                        LicenseCheck = baseModel.LicenseCheck,
                        ClientVersion = baseModel.ClientVersion,
                        ClientProduct = baseModel.ClientProduct
                    }, certificate);
                    // Faults are marked handled so they only get logged. On any outcome other than
                    // success, the thumbprint and certificate stay in place, and the next Start
                    // with the feature off tries again.
                    clientRegisteredResultTask.ContinueWith(t =>
                        {
                        if (t.IsCanceled)
                        {
                        }
                        else if (t.IsFaulted)
                        {
                            t.Exception.Handle(e => true);
                            wLog2.Log(string.Format("Disabling Remote Status failed: {0}", t.Exception), LoggerSeverities.Emergency);
                        }
                        else
                        {
                            var clientRegisteredResult = t.Result;
                            if (clientRegisteredResult.ResultStatus == PlainStatus.Success)
                            {
                                wLog2.Log(string.Format("Disabling Remote Status was successful, forgetting certificate with thumbprint {0}", availableThumbprint), LoggerSeverities.Emergency);
                                // The thumbprint is cleared first and the certificate is then
                                // removed from the store. After this, later starts with the
                                // feature off find nothing to disable.
                                settings.RemoteStatusEstablishedCertificateThumbprint = null;
                                var storeMy = new X509Store(StoreName.My, StoreLocation.LocalMachine);
                                try
                                {
                                    storeMy.Open(OpenFlags.ReadWrite);
                                    storeMy.Remove(certificate);
                                    wLog2.Log(string.Format("Removed certificate with thumbprint {0} from machine certificate store", availableThumbprint), LoggerSeverities.Debug);
                                }
                                finally
                                {
                                    storeMy.Close();
                                }
                            }
                        }
                    });
                }
            }
        }
    }

    /// <summary>
    /// firstTry limits the recovery to one attempt. The recursive call passes false, so a second
    /// refusal ends with the link left down instead of looping.
    /// </summary>
    private void EstablishRemoteStatusConnection(SettingsLive settings, bool firstTry)
    {
        // onlyExisting=false, so this always yields a certificate. A new one is generated and
        // stored if none is found, and Item2 reports which case happened.
        var certificateTuple = GetRemoteStatusCertificate(settings, false);
        var certificate = certificateTuple.Item1;
        _remoteStatusCertificate = certificate;

        var baseModel = this.GetBaseModel();

        bool certificateIsNew = certificateTuple.Item2;
        if (certificateIsNew)
        {
            wLog2.Log(string.Format("Registering client with Remote Status with new certificate (thumbprint {0})", certificate.Thumbprint), LoggerSeverities.Emergency);
            // Registration sends the certificate's public key and thumbprint so the backend can
            // link later signed calls to this client.
            var clientRegisteredResultTask = RemoteStatus.RegisterClient_v1Async(_universe.ServerCommunication.ServerEndpoint, new RemoteStatusClientRegisterJson_v1()
                {
                    LicenseCheck = baseModel.LicenseCheck,
                    ClientProduct = baseModel.ClientProduct,
                    ClientVersion = baseModel.ClientVersion,
                    ClientCertificate = new RemoteStatusCertificateJson_v1()
                    {
                        CertificatePublicKey = certificate.GetPublicKeyString(),
                        Thumbprint = certificate.Thumbprint,
                    }
                });
            clientRegisteredResultTask.ContinueWith(t =>
                {
                    if (t.IsCanceled)
                    {
                    }
                    else if (t.IsFaulted)
                    {
                        t.Exception.Handle(e => true);
                        wLog2.Log(string.Format("Registering client with Remote Status failed: {0}", t.Exception), LoggerSeverities.Emergency);
                    }
                    else
                    {
                        var clientRegisteredResult = t.Result;
                        // On success, the access-client table and the account and node IDs are
                        // stored before the link is set up, because relay handlers look up senders
                        // in that table.
                        if (clientRegisteredResult.ResultStatus == PlainStatus.Success)
                        {
                            SetKnownAccessClients(clientRegisteredResult.AccessClients);
                            _knownRemoteStatusAccountID = clientRegisteredResult.RemoteStatusAccountID;
                            _knownNodeID = clientRegisteredResult.RemoteStatusComputerID;

                            this.SetUpRemoteStatusLink(true);
                        }
                        else
                        {
                            // Clears the table on a refused registration. With it empty, every
                            // node-specific relay request is ignored, and
                            // SetUpRemoteStatusLink(false) creates no link.
                            wLog2.Log(string.Format("Registering client with Remote Status returned Fail status; don't enable Remote Status"), LoggerSeverities.Emergency);

                            SetKnownAccessClients(new RemoteStatusAvailableAccessClient_v1[0]);

                            this.SetUpRemoteStatusLink(false);
                        }
                    }
                });
        }
        else
        {
            wLog2.Log(string.Format("Reload access clients from Remote Status with existing certificate (thumbprint {0})", certificate.Thumbprint), LoggerSeverities.Emergency);
            // Authenticates with the stored certificate instead of sending it again. The reply
            // returns the current access clients along with the account and node IDs.
            var getClientResultTask = RemoteStatus.ClientGetAccessClients_v1Async(_universe.ServerCommunication.ServerEndpoint, new RemoteStatusClientGetAccessClientsJson_v1()
            {
                LicenseCheck = baseModel.LicenseCheck,
                ClientVersion = baseModel.ClientVersion,
                ClientProduct = baseModel.ClientProduct
            }, _remoteStatusCertificate);
            
            getClientResultTask.ContinueWith(t =>
                {
                    if (t.IsCanceled)
                    {
                    }
                    else if (t.IsFaulted)
                    {
                        t.Exception.Handle(e => true);
                        wLog2.Log(string.Format("Reload access clients from Remote Status failed: {0}", t.Exception), LoggerSeverities.Emergency);
                    }
                    else
                    {
                        var getClientResult = t.Result;
                        if (getClientResult.ResultStatus == PlainStatus.Success)
                        {
                            _knownRemoteStatusAccountID = getClientResult.RemoteStatusAccountID;
                            _knownNodeID = getClientResult.RemoteStatusComputerID;
                            this.SetUpRemoteStatusLink(true);
                            SetKnownAccessClients(getClientResult.AccessClients);
                        }
                        else
                        {
                            // A refused reload on the first try is treated as a lost registration.
                            // The thumbprint is cleared and the certificate removed, so the
                            // recursive call generates a new certificate and takes the
                            // registration branch.
                            if (firstTry)
                            {
                                wLog2.Log(string.Format("Reload access clients from Remote Status returned Fail status; possibly removed, try re-registering"), LoggerSeverities.Emergency);
                                _remoteStatusCertificate = null;
                                settings.RemoteStatusEstablishedCertificateThumbprint = null;
                                    string certTP = certificate.Thumbprint;
                                var storeMy = new X509Store(StoreName.My, StoreLocation.LocalMachine);
                                try
                                {
                                    storeMy.Open(OpenFlags.ReadWrite);
                                    storeMy.Remove(certificate);
                                    wLog2.Log(
                                        string.Format(
                                                "Removed certificate with thumbprint {0} from machine certificate store" +
                                                " due to re-registering", certTP), LoggerSeverities.Debug);
                                }
                                finally
                                {
                                    storeMy.Close();
                                }

                                this.EstablishRemoteStatusConnection(settings, false);
                            }
                            else
                            {
                                // Second refusal in a row: the link is not created and the table
                                // is emptied, so node requests are ignored.
                                wLog2.Log(string.Format("Reload access clients from Remote Status returned Fail status; don't enable Remote Status"), LoggerSeverities.Emergency);

                                this.SetUpRemoteStatusLink(false);
                                SetKnownAccessClients(new RemoteStatusAvailableAccessClient_v1[0]);
                            }
                        }
                    }
                });
        }
    }

    /// <summary>
    /// Gets the base Status v1 model, with product, version and license check already attached.
    /// </summary>
    /// <returns>base model</returns>
    internal RemoteStatusClientDisableJson_v1 GetBaseModel()
    {
        // Collects this machine's current details, such as local IPs joined with ";", database
        // size, fully qualified name and OS version, for the license check that every backend
        // request carries.
        string version = _clientVersionLazy.Value;
        string ipAddress = string.Join(";", LocalIPs.GetLocalIPs().AsEnumerable());
        long dbSize = Utilities.GetDbSize();
        string computerName = Utilities.GetLocalhostFQDN();
        Version windowsVersion = Environment.OSVersion.Version;

        // The disable model doubles as the shared base. Other requests copy its LicenseCheck,
        // ClientVersion and ClientProduct fields.
        return new RemoteStatusClientDisableJson_v1()
            {
                LicenseCheck = new LicenseCheckLicenseJson_v2()
                {
                    LicenseKey = _universe.LastKnownLicenseKeyAsString,
                    ClientVersion = version,
                    ComputerName = computerName,
                    DBSize = dbSize,
                    IPAddress = ipAddress,
                    WindowsVersion = windowsVersion.ToString(),
                    WindowsIsServer = WindowsVersion.IsServer,
                    WindowsIs64Bit = Environment.Is64BitOperatingSystem
                },
                ClientProduct = "Obvilin.Client",
                ClientVersion = version
            };
    }

    /// <summary>
    /// Relay callback. Subscriptions held by nodes that are no longer connected are dropped, so
    /// updates go only to connected nodes.
    /// </summary>
    public void RelayConnectedNodesChanged(ImmutableHashSet<Guid> connectedNodeIDs)
    {
        _sectionSubscriptionManager.UnsubscribeNodesNotConnected(connectedNodeIDs);
    }

    void SetUpRemoteStatusLink(bool running)
    {
        // Only true does anything. With false, no link or subscription manager is created, and
        // later relay callbacks have nothing to act on.
        if (running)
        {
            _relayLink = new RelayLink(new RelayLinkClientAdapter(this));

            // Protocol tracing is switched on only when a file with this name sits next to the
            // program.
            if (File.Exists(Utilities.GetFullPathToFileNextToProgram("relay-protocol-log.txt")))
            {
                RelayLink.SetProtocolTrace(true);
            }

            _relayLink.AcquireRelayQuickToken(_cancellationTokenForRelay);

            // The subscription manager needs both the value provider and the live link, so it is
            // created after the link.
            _sectionSubscriptionManager = new RemoteStatusRelaySectionSubscriptionManager(
                    _remoteStatusSectionedValueProvider,
                    _relayLink);

            _relayLink.ConnectedNodeIDs.Subscribe(this.RelayConnectedNodesChanged);

            // Each non-null RTT result is passed on as a service event carrying the elapsed time
            // and timestamp.
            _relayLink.LatestRttCheckResultCurrentValue.Subscribe(rtt =>
                {
                    if (rtt != null)
                    {
                        _universe.ServiceEventsPublisher.SendEvent(new RemoteStatusRTTResultsServiceEvent(rtt.Elapsed, rtt.Timestamp), false);
                    }
                });

            // Only the connected-state subscription is kept in this disposable set. It is cleared
            // first so that setting up the link again leaves just one such subscription in the
            // set.
            _relayUseDisposables.Clear();
            _relayUseDisposables.Add(_relayLink.ConnectedObservable.Subscribe(this.RelayConnectedChanged));

            // Each server-info update from the relay marks Remote Status as active with that info.
            _relayLink.ServerInfoCurrentValue.Subscribe(si =>
                {
                    _universe.SetRemoteStatusRelayActive(si, true);
                });
        }
    }

    public void RelayConnectedChanged(bool isConnected)
    {
        bool oldConnectedState = _relayIsConnected;
        var changed = isConnected != oldConnectedState;
        _relayIsConnected = isConnected;
        // Only a real change to connected counts as a fresh connection. Any other notification,
        // whether a disconnect or a repeated "connected", goes to the else branch.
        if (isConnected && changed)
        {
            // Example: a connect sets the generation to 1, then a disconnect and a reconnect set
            // it to 2. A continuation still waiting from generation 1 sees 1 != 2 and returns
            // without sending.
            _relayIsConnectedGeneration++;
                    var connectionGenerationOrdered = _relayIsConnectedGeneration;
                    
            // Waits for the first non-null full status. If the provider has none yet, the resend
            // is held back until it does.
            _remoteStatusSectionedValueProvider.FullStatusWrapperCurrentValue.FirstAsync(v => v != null).ToTask().ContinueWith(tv =>
                {
                    if (connectionGenerationOrdered != _relayIsConnectedGeneration)
                    {
                        return;
                    }
                    var fullStatusWrapper = tv.Result;

                    // re-send the sectioned status so the new server will have it
                    var toSend = fullStatusWrapper;
                    // Sends the full status before enabling incremental updates, so the relay
                    // holds a complete snapshot before any section changes arrive.
                    _relayLink.SendSectionStatusToAccount(toSend);

                    _sectionSubscriptionManager.EnableUpdates();
                }, TaskContinuationOptions.OnlyOnRanToCompletion);
        }
        else
        {
            // Stops section updates until the next fresh connection enables them again.
            _sectionSubscriptionManager.DisableUpdatesUntilEnabled();
        }
    }

    /// <summary>
    /// If we don't find a sender, refresh the lastKnownAccessClients from backend.
    /// </summary>
    private Task<bool> RefreshFromBackendKnownAccessClients()
    {
        // Wraps the backend call in a TaskCompletionSource, so callers get true only when a reply
        // arrived and the table was replaced. A fault or a cancellation gives false.
        var baseModel = this.GetBaseModel();

        TaskCompletionSource<bool> tcs = new TaskCompletionSource<bool>();
        wLog2.Log(string.Format("refresh access client certificates because of unseen certificate"), LoggerSeverities.Debug);
        var getAccessClientResultTask = RemoteStatus.ClientGetAccessClients_v1Async(_universe.ServerCommunication.ServerEndpoint, new RemoteStatusClientGetAccessClientsJson_v1()
        {
            LicenseCheck = baseModel.LicenseCheck,
            ClientVersion = baseModel.ClientVersion,
            ClientProduct = baseModel.ClientProduct
        }, _remoteStatusCertificate);

        // Exactly one of the three continuations runs, chosen by how the call ends. Each one
        // completes the shared source with TrySetResult.
        getAccessClientResultTask.ContinueWith(t =>
            {
            var getAccessClientResult = t.Result;
            wLog2.Log(string.Format("refreshed access client certificates because of unseen certificate"), LoggerSeverities.Debug);
            // Replaces the table with the backend's current list, which also rebuilds the node
            // dictionary used by the relay handlers.
            SetKnownAccessClients(getAccessClientResult.AccessClients);
            tcs.TrySetResult(true);
        }, TaskContinuationOptions.OnlyOnRanToCompletion);
        getAccessClientResultTask.ContinueWith(t =>
        {
            // Marks the exception handled so the faulted task does not go unobserved; the failure
            // is only logged and reported as false.
            t.Exception.Handle(x => true);
            wLog2.Log(string.Format("exception trying to refresh access client certificates because of unseen certificate: {0}", t.Exception), LoggerSeverities.Debug);
            tcs.TrySetResult(false);
        }, TaskContinuationOptions.OnlyOnFaulted);
        // A cancelled task may or may not carry an exception, which is why Exception is checked
        // before it is handled.
        getAccessClientResultTask.ContinueWith(t =>
        {
            if (t.Exception != null)
            {
                t.Exception.Handle(x => true);
            }
            wLog2.Log(string.Format("cancelled (probably timeout) trying to refresh access client certificates because of unseen certificate: {0}", t.Exception), LoggerSeverities.Debug);
            tcs.TrySetResult(false);
        }, TaskContinuationOptions.OnlyOnCanceled);
        return tcs.Task;
    }

    /// <summary>
    /// The raw array and the node dictionary are replaced together. Lookups by ID in either one
    /// then see the same list, for example an empty array giving an empty dictionary.
    /// </summary>
    private void SetKnownAccessClients(RemoteStatusAvailableAccessClient_v1[] resAccessClients)
    {
        _lastKnownAccessClients = resAccessClients;
        // ToDictionary throws if two access clients share an ID, and then the array has been
        // updated but the dictionary has not.
        _relayLinkNodes = _lastKnownAccessClients.ToDictionary(c => c.RemoteStatusAccessClientID, c => new RelayLinkNode(c));
    }

    /// <summary>
    /// Routes the message by runtime type. Messages of any other type are ignored.
    /// </summary>
    public void ReceivedRelayMessageFromNode(Guid accountID, Guid nodeID, RemoteStatusRelayMessage message)
    {
        RemoteStatusRelayExportSettingsRequest export = message as RemoteStatusRelayExportSettingsRequest;
        if (export != null)
        {
            HandleExportSettingsRequest(export, nodeID);
                        return;
                    }

        RemoteStatusRelayBanForgiveRequest remoteStatusRelayBanForgiveRequest = message as RemoteStatusRelayBanForgiveRequest;
        if (remoteStatusRelayBanForgiveRequest != null)
        {
            this.HandleBanForgiveRequest(remoteStatusRelayBanForgiveRequest, nodeID);
                    }

        RemoteStatusRelayBanInfoRequest banInfoRequest = message as RemoteStatusRelayBanInfoRequest;
        if (banInfoRequest != null)
        {
            this.HandleBanInfoRequest(banInfoRequest, nodeID);
            return;
        }

        RemoteStatusRelayEnableFullStatusRequest enable = message as RemoteStatusRelayEnableFullStatusRequest;
        if (enable != null)
        {
            this.HandleFullStatusEnableRequest(enable, nodeID);
        }
            }

    private void HandleBanForgiveRequest(RemoteStatusRelayBanForgiveRequest remoteStatusRelayBanForgiveRequest, Guid nodeID)
    {
        // Requests from nodes missing in the current access-client table are dropped without a
        // reply.
        RelayLinkNode node = _relayLinkNodes.GetOrDefault(nodeID);
        if (node == null)
        {
            return;
        }

        // Takes the single IP address from the request and records a pardon for it, stamped with
        // the current UTC time.
        var address = remoteStatusRelayBanForgiveRequest.IPAddress.SingleAddress.IPAddress;
        _universe.PardonHandler.AddPardon(new BanPardon(address, DateTime.UtcNow), true);
    }

    /// <summary>
    /// Enable subscribes the node to the ban section and disable unsubscribes it. Either way the
    /// node must be a known access client.
    /// </summary>
    private void HandleFullStatusEnableRequest(RemoteStatusRelayEnableFullStatusRequest enable, Guid nodeID)
    {
        RelayLinkNode node = _relayLinkNodes.GetOrDefault(nodeID);
        if (node == null)
        {
            return;
        }

        if (enable.Enable)
        {
            _sectionSubscriptionManager.Subscribe(typeof(RemoteStatusRelayBanSectionWrapper), node);
        }
        else
        {
            _sectionSubscriptionManager.Unsubscribe(typeof(RemoteStatusRelayBanSectionWrapper), node);
        }
    }

    /// <summary>
    /// Looks up the sending node and returns early when it is not a known access client.
    /// </summary>
    private void HandleBanInfoRequest(RemoteStatusRelayBanInfoRequest banInfoRequest, Guid nodeID)
    {
        RelayLinkNode node = _relayLinkNodes.GetOrDefault(nodeID);
        if (node == null)
        {
            return;
        }
    }

    /// <summary>
    /// Exports the requested settings keys, with the license key only if the request asks for it,
    /// and sends them back to the requesting node.
    /// </summary>
    private void HandleExportSettingsRequest(RemoteStatusRelayExportSettingsRequest export, Guid nodeID)
    {
        RelayLinkNode node = _relayLinkNodes.GetOrDefault(nodeID);
        if (node == null)
        {
            return;
        }

        try
        {
            // ExportSettings returns the exported settings as bytes, which the response carries as
            // its File.
            byte[] exported = _universe.GetSettingsExporter()
                    .ExportSettings(export.QualifiedKeys, export.IncludeLicenseKey);
            _relayLink.SendExportSettingsResponse(node, new RemoteStatusRelayExportSettingsResponse()
                {
                    ResponseToRequestID = export.RequestID,
                    File = exported
                });
        }
        catch (Exception e)
        {
            wLog2.Log("An error occurred trying to export settings to node " + nodeID + " " + e, LoggerSeverities.Error);
            // On failure the error is logged and a reply is still sent, tagged with the request ID
            // and with a null File, so the requester gets a definite answer.
            _relayLink.SendExportSettingsResponse(node, new RemoteStatusRelayExportSettingsResponse()
                {
                    ResponseToRequestID = export.RequestID,
                    File = null
                });
        }
    }

    /// <summary>
    /// Only the announce request is handled. It is answered with the full status value the provider
    /// holds at that moment.
    /// </summary>
    public void ReceivedRelayMessageFromAccount(Guid accountID, Guid nodeID, RemoteStatusRelayMessage message)
    {
        RemoteStatusRelayPleaseAnnounceStatus pleaseAnnounce = message as RemoteStatusRelayPleaseAnnounceStatus;
        if (pleaseAnnounce != null)
        {
            wLog2.Log("RELAY asked to announce status; announcing status...", LoggerSeverities.Debug);
            _relayLink.SendSectionStatusToAccount(_remoteStatusSectionedValueProvider.FullStatusWrapperCurrentValue.Value);
            return;
        }
    }

    /// <summary>
    /// Gets the signature key of the sender using the known access clients info.
    /// Refreshes the info from backend when not found.
    /// </summary>
    /// <param name="senderID">sender of command</param>
    /// <returns>null if not exists</returns>
    public Task<RSACryptoServiceProvider> GetSignatureKeyForAccessClientAsync(Guid senderID)
    {
        // Always returns a task, even when the key is already known. In that case the task is
        // completed straight away; only an unseen sender waits for the backend.
        var tcs = new TaskCompletionSource<RSACryptoServiceProvider>();
        // A sender ID equal to this client's own node ID is checked against the key of this
        // client's own certificate.
        if (senderID == _knownNodeID)
        {
            var keyPair = GetPublicKeyAsKey(_remoteStatusCertificate.GetPublicKeyString());
            tcs.TrySetResult(keyPair);
            return tcs.Task;
        }

        var accessClient = _lastKnownAccessClients.FirstOrDefault(ac => ac.RemoteStatusAccessClientID == senderID);
        if (accessClient != null)
        {
            var publicKey = accessClient.CertificatePublicKey;
            var keyPair = GetPublicKeyAsKey(publicKey);

            tcs.TrySetResult(keyPair);
            return tcs.Task;
        }
        else
        {
            // An unknown sender triggers one refresh from the backend and then a second lookup.
            // The continuation runs however the refresh ends, so the task still completes, with
            // null when the sender is still missing.
            var refreshBackendTask = RefreshFromBackendKnownAccessClients();
            refreshBackendTask.ContinueWith(t =>
                {
                var ac2 = _lastKnownAccessClients.FirstOrDefault(ac => ac.RemoteStatusAccessClientID == senderID);
                    if (ac2 != null)
                    {
                        var publicKey = ac2.CertificatePublicKey;
                        var keyPair = GetPublicKeyAsKey(publicKey);
                        tcs.TrySetResult(keyPair);
                    }
                    else
                    {
                        tcs.TrySetResult(null);
                    }
                });
            return tcs.Task;
        }
    }

    /// <summary>
    /// Converts a hex string into bytes, two characters per byte. For example "1F" gives (1
    /// &lt;&lt; 4) + 15 = 31, and an empty string gives an empty array.
    /// </summary>
    public static byte[] StringToByteArrayFastest(string hex)
    {
        // An odd length such as 5 cannot be split into whole bytes and throws.
        if (hex.Length%2 == 1)
            throw new Exception("The binary key cannot have an odd number of digits");

        byte[] arr = new byte[hex.Length >> 1];

        for (int i = 0; i < hex.Length >> 1; ++i)
        {
            // i << 1 is the index of the high nibble and (i << 1) + 1 the low nibble. For i = 2
            // these are characters 4 and 5.
            arr[i] = (byte)((GetHexVal(hex[i << 1]) << 4) + (GetHexVal(hex[(i << 1) + 1])));
        }

        return arr;
    }

    /// <summary>
    /// Maps one hex character to its value through character codes. Codes below 58 are digits,
    /// codes below 97 are uppercase letters, and the rest are lowercase letters.
    /// </summary>
    public static int GetHexVal(char hex)
    {
        int val = (int)hex;
        // Examples: '7' (55) gives 55 - 48 = 7, 'B' (66) gives 66 - 55 = 11, and 'b' (98) gives 98
        // - 87 = 11.
        return val - (val < 58 ? 48 : (val < 97 ? 55 : 87));
    }

    /// <summary>
    /// Rebuilds an RSA public key from the hex form that the backend and GetPublicKeyString use.
    /// </summary>
    private static RSACryptoServiceProvider GetPublicKeyFromPublicKeyString(string publicKey)
    {
        byte[] rgb2 = StringToByteArrayFastest(publicKey);

        // The key bytes are wrapped with this algorithm OID and an encoded NULL parameter to form
        // a PublicKey. Its Key is then cast to RSACryptoServiceProvider.
        var oid = new Oid("1.2.840.113549.1.1.1");
        var keyAsn = new AsnEncodedData(rgb2);
        var asnEncodedData = new AsnEncodedData(new byte[] { 5 /*NULL*/, 0 });
            var unverifiedKey = new PublicKey(oid, asnEncodedData, keyAsn);
        var publicRsaKey = (RSACryptoServiceProvider)unverifiedKey.Key;
        return publicRsaKey;
    }

    /// <summary>
    /// Cached by key string, so repeated signature checks for the same access client reuse one
    /// provider instance.
    /// </summary>
    private RSACryptoServiceProvider GetPublicKeyAsKey(string publicKey)
    {
        return _cachedPublicKeys.GetOrAdd(publicKey, pk => GetPublicKeyFromPublicKeyString(publicKey));
    }

    /// <summary>
    /// Asks the universe for extra time before the service stop completes.
    /// </summary>
    public void AllowTimeForStop()
    {
        _universe.AllowExtraTimeForServiceStop();
    }
}
}
