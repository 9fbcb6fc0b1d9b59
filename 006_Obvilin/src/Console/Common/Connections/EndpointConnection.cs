/*
 * Keeps one long-lived connection to a discovered endpoint and exposes its state as observables
 * that stay valid across reconnects. Each attempt is a BlipCommunication held in a
 * MutableCurrentValue, and Piper switches every public stream over to whichever communication is
 * current, so subscribers do not resubscribe when WhenBlipDisconnected swaps in a fresh one after
 * RetryPeriod. Incoming data snapshots and incremental updates feed a BlipDataClient built over
 * the shared Root. Hello, transport, metrics and log messages update per-communication values, and
 * all other messages are fanned out by exact runtime type through MessageCatcher. UpdateUp
 * separately tracks one upgrade-status hub subscription and decodes its MessagePack payloads.
 */
using Microsoft.AspNetCore.SignalR.Client;
using MessagePack;
using Newtonsoft.Json;
using Obvilin.Backend.Client;
using Obvilin.BlipData.ObvilinService.Client;
using Obvilin.RelayCommunicationCommon;
using Obvilin.RelayNode.NodeClientCommon;
using Obvilin.Service.Shared;
using Obvilin.Service.Shared.BlipData;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Net.WebSockets;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Channels;
using System.Threading.Tasks;
using static System.FormattableString;
using Obvilin.Core.Common;

namespace Obvilin.Console.Common.Connections
{
	internal class EndpointConnection : IGetPipedMessageSequence<BlipMessageFromService>
	{
		/// <summary>
		/// Derived from IsConnected plus the sticky _hasConnectedEver flag, so the lamp can tell a
		/// first connect apart from a reconnect.
		/// </summary>
		private enum ConnectionStatus : byte
		{
			HasNeverConnectedConnecting,
			Connected,
			HasConnectedBeforeReconnecting,
		}

		private readonly IStoredAuthenticationTokenPerAccountIDSource _authenticationTokenPerAccountIDSource;
		private readonly BlipObvilinNetworkEnvironment _networkEnvironment;
		private readonly Action<string> _logger;
		/// <summary>
		/// Starts at "?" and is exposed read-only through DebugBlipDataModel.
		/// </summary>
		private readonly MutableCurrentValue<string> _debugBlipDataModel = new MutableCurrentValue<string>("?");
		private readonly MutableCurrentValue<UdpAnnouncementSignedDataModel> _announcementInfo;
		/// <summary>
		/// Set by the first true from IsConnected and never cleared, so every later false is read
		/// as reconnecting rather than connecting.
		/// </summary>
		private bool _hasConnectedEver;

		/// <summary>
		/// Replaced with a new communication on every reconnect; _currentBlipCommunicationPiper and
		/// the command methods always read the current value.
		/// </summary>
		private readonly MutableCurrentValue<BlipCommunication> _currentBlipCommunication;
		private readonly Piper<BlipCommunication, BlipMessageFromService> _currentBlipCommunicationPiper;
		/// <summary>
		/// Null when no upgrade is tracked, and reset to null whenever UpdateUp switches to a
		/// different upgrade status ID.
		/// </summary>
		private readonly MutableCurrentValue<ReconstructedUpgradeStatus> _latestReconstructedUpgradeStatus;

		/// <summary>
		/// At most one hub subscription exists at a time; UpdateUp stops and replaces it when the
		/// requested ID changes.
		/// </summary>
		private SignalRChecker _checker;
		private BlipCommunicationParameters _blipParameters;

		private Root _root;
		private BlipDataClient _blipDataClient;
		/// <summary>
		/// Emits the tunnel ID handed to SupersededByNewerConnection, exposed through
		/// SupersededByTunnelIDs.
		/// </summary>
		private readonly Subject<Guid> _supersededTunnel = new Subject<Guid>();

		public IDiscoveredEndpoint Endpoint { get; }
		public ICurrentValue<string> DebugBlipDataModel { get; }
		public Root BlipDataModel { get; }
		public ICurrentValue<UdpAnnouncementSignedDataModel> MostRecentAnnouncementInfo => _announcementInfo.CurrentValue;

		public AvailableObvilinService AvailableObvilinService { get; }

		internal string UniqueID { get; }

		public EndpointConnection(IDiscoveredEndpoint discoveredEndpoint, IStoredAuthenticationTokenPerAccountIDSource authenticationTokenPerAccountIDSource, BlipObvilinNetworkEnvironment networkEnvironment, Action<string> logger = null)
		{
			// Takes the first hyphen-separated group of a new GUID, i.e. 8 hex characters, e.g.
			// "3f2a9c1b" from "3f2a9c1b-0d4e-...".
			UniqueID = Guid.NewGuid().ToString().Split('-').First();

			_authenticationTokenPerAccountIDSource = authenticationTokenPerAccountIDSource;
			_networkEnvironment = networkEnvironment;
			_logger = logger;
			Endpoint = discoveredEndpoint;
			_root = new Root();
			AvailableObvilinService = new AvailableObvilinService(discoveredEndpoint, _root);
			_announcementInfo = new MutableCurrentValue<UdpAnnouncementSignedDataModel>(discoveredEndpoint.SignedData);
			DebugBlipDataModel = _debugBlipDataModel.CurrentValue;
			// BlipDataModel and the data client are given the same Root instance, so what the
			// client processes in UpdateSnapshot and MergeIncrementalChanges lands in the model
			// callers see.
			var vocabulary = VocabularyCalculator.CalculateVocabulary(_root);
			BlipDataModel = _root;
			_blipDataClient = new BlipDataClient(_root, vocabulary);
			_root.Basic.NodeIdentity.NodeID.Throttle(TimeSpan.FromSeconds(2)).Subscribe(val => { });
			ushort? overridePortForLoopback = null;
			// The loopback port is used only when the endpoint was found via loopback and its
			// signed data carries one; Start then prefers it over BlipPort, e.g. BlipLoopbackPort
			// 5000 and BlipPort 6000 connect to 5000.
			if (discoveredEndpoint.DiscoveredFromLoopback && discoveredEndpoint.SignedData.BlipLoopbackPort is ushort p)
			{
				overridePortForLoopback = p;
			}
			// Built once and shared by every communication, including reconnects, so the 2.5
			// second retry period and the auth factory stay fixed; the logger is wrapped to prefix
			// each line with the endpoint's IPEndPoint, and a null logger stays null so Log does
			// nothing.
			_blipParameters = new BlipCommunicationParameters(this, overridePortForLoopback, ResolveAuthenticationHandler, networkEnvironment, TimeSpan.FromSeconds(2.5), logger == null ? null : new Action<string>(str => logger(Invariant($"{Endpoint.IPEndPoint} {str}"))));
			// Created but not started; Start must be called to begin the first attempt.
			var initialBlipCommunication = new BlipCommunication(this, logger);
			_currentBlipCommunication = new MutableCurrentValue<BlipCommunication>(initialBlipCommunication);
			_currentBlipCommunicationPiper = new Piper<BlipCommunication, BlipMessageFromService>(_currentBlipCommunication);

			// Each property switches to the matching stream of the current communication; the
			// second argument is the initial value handed to ToCurrentValue, e.g. false for
			// IsConnected.
			LatestKnownMetrics = _currentBlipCommunicationPiper.GetObservable(b => b.LatestKnownMetrics, null);
			LatestBlipHello = _currentBlipCommunicationPiper.GetObservable(b => b.LatestBlipHello, null);
			LatestTransportType = _currentBlipCommunicationPiper.GetObservable(b => b.LatestTransportType, null);
			LatestSeenAndValidatedCertificate = _currentBlipCommunicationPiper.GetObservable(b => b.LatestSeenAndValidatedCertificate, null);
			IsConnected = _currentBlipCommunicationPiper.GetObservable(b => b.IsConnected, false);
			CurrentAuthentication = _currentBlipCommunicationPiper.GetObservable(b => b.CurrentAuthentication, null);
			EffectivePermission = _currentBlipCommunicationPiper.GetObservable(b => b.EffectivePermission, null);
			LatestState = _currentBlipCommunicationPiper.GetObservable(b => b.LatestState, null);
			EndpointText = _currentBlipCommunicationPiper.GetObservable(b => b.EndpointText, null);

			// FirstAsync(c => c) reacts only to the first true and then completes, so the flag is
			// set once per EndpointConnection, not per communication.
			IsConnected.FirstAsync(c => c).Subscribe(_ => _hasConnectedEver = true);
			InternalConnectionStatus = IsConnected.Select(c => c ? ConnectionStatus.Connected : (_hasConnectedEver ? ConnectionStatus.HasConnectedBeforeReconnecting : ConnectionStatus.HasNeverConnectedConnecting));
			// Unknown enum values map to null and are filtered out; Publish().RefCount() shares
			// one upstream subscription among all subscribers, and the current value starts as
			// yellow "Connecting..." before any status arrives.
			ReadableConnectionStatus = InternalConnectionStatus.Select((ConnectionStatus cs) =>
			{
				switch (cs)
				{
					case ConnectionStatus.HasNeverConnectedConnecting:
						return LampStatusConstruction.Status(StatusColor.Yellow, "Connecting...");
					case ConnectionStatus.Connected:
						return LampStatusConstruction.Status(StatusColor.Green, "Connected");
					case ConnectionStatus.HasConnectedBeforeReconnecting:
						return LampStatusConstruction.Status(StatusColor.Yellow, "Reconnecting...");
					default:
						return null;
				}
			}).Where(ls => ls != null).Select(lamp => lamp).Publish().RefCount().ToCurrentValue(initialValue: LampStatusConstruction.Status(StatusColor.Yellow, "Connecting..."));

			// Uses the overload without an initial value, so nothing is emitted until the current
			// communication's log reader produces a list.
			LogLines = _currentBlipCommunicationPiper.GetObservable(b => b.LogLines);

			// Stays null until UpdateUp's hub subscription delivers a payload.
			_latestReconstructedUpgradeStatus = new MutableCurrentValue<ReconstructedUpgradeStatus>(null);
			LatestReconstructedUpgradeStatus = _latestReconstructedUpgradeStatus.AsObservable();
		}

		/// <summary>
		/// Messages are routed by exact runtime type, so subscribing with a base type only sees
		/// messages whose runtime type is exactly that type; snapshots, incremental updates, hello,
		/// transport type, forwarded logs and metric lists are consumed earlier and never reach
		/// this stream.
		/// </summary>
		public IObservable<TBlip> GetPipedMessageSequence<TBlip>() where TBlip : BlipMessageFromService => _currentBlipCommunicationPiper.GetPipedMessageObservable<TBlip>();

		public IObservable<ILampStatus> ReadableConnectionStatus { get; }

		private IObservable<ConnectionStatus> InternalConnectionStatus { get; }

		/// <summary>
		/// With an account ID the per-account source supplies the handlers, attempting local
		/// authentication only for UDP endpoints; without one, loopback endpoints get a loopback
		/// handler and others a token handler with fixed arguments, wrapped in a current value that
		/// nothing here changes. Called once per Start with LinkedAccountID from the signed data.
		/// </summary>
		private ICurrentValue<IBlipClientAuthenticationHandler> ResolveAuthenticationHandler(Guid? withinAccountID)
		{
			if (withinAccountID is Guid g)
			{
				return _authenticationTokenPerAccountIDSource.GetClientAuthenticationHandlersForAccountID(g, attemptLocal: this.Endpoint.EndpointType == DiscoveredEndpointType.Udp, fromLoopback: this.Endpoint.DiscoveredFromLoopback);
			}
			IBlipClientAuthenticationHandler handler = this.Endpoint.DiscoveredFromLoopback ? new BlipClientAuthenticationHandlerLoopback() : new BlipClientAuthenticationHandlerToken("setup", "");
			return new MutableCurrentValue<IBlipClientAuthenticationHandler>(handler);
		}

		/// <summary>
		/// Select followed by Switch drops the subscription to the previous source's stream
		/// whenever the current source changes and subscribes to the new one, so downstream
		/// subscribers see one continuous sequence across reconnects.
		/// </summary>
		private class Piper<TSource, TMessageBase> where TSource : IHasPiperSource<TMessageBase>
		{
			private ICurrentValue<TSource> _source;
			public Piper(ICurrentValue<TSource> source)
			{
				_source = source;
			}
			public IObservable<T> GetPipedMessageObservable<T>() where T : TMessageBase => _source.AsObservable().Select(s => s.GetMessages<T>()).Switch();

			public IObservable<T> GetObservable<T>(Func<TSource, IObservable<T>> obs) => _source.AsObservable().Select(obs).Switch();

			/// <summary>
			/// Same as the overload above, but wrapped with ToCurrentValue so there is a value
			/// before the first source emits.
			/// </summary>
			public IObservable<T> GetObservable<T>(Func<TSource, IObservable<T>> obs, T initialValue) => _source.AsObservable().Select(obs).Switch().ToCurrentValue(initialValue);
		}
		private interface IHasPiperSource<TBase>
		{
			IObservable<TMessage> GetMessages<TMessage>() where TMessage : TBase;
		}

		/// <summary>
		/// Joins the upgrade hub at DirectoryServer + "/signalr-upgrades" for a single upgrade
		/// status ID; setup runs on a background task, so the constructor returns before the
		/// connection exists.
		/// </summary>
		private class SignalRChecker
		{
			private readonly HubConnection _hubClient;

			public string UpgradeStatusID { get; }

			public SignalRChecker(string upgradeStatusID, string server, Action<byte[]> updateContents)
			{
				UpgradeStatusID = upgradeStatusID;
				_hubClient = new HubConnectionBuilder().WithUrl(server + "/signalr-upgrades").Build();
				Task.Run(async () =>
				{
					// The handler is registered before StartAsync and Join so updates pushed right
					// after joining already reach updateContents.
					_hubClient.On<byte[]>("update", updateContents);
					await _hubClient.StartAsync();
					await _hubClient.SendAsync("Join", upgradeStatusID);
				});
			}

			/// <summary>
			/// Requests the hub connection to stop and returns without waiting for it to finish.
			/// </summary>
			public void Stop()
			{
				_hubClient.StopAsync();
			}
		}

		public IObservable<string> EndpointText { get; }
		public IObservable<string> LatestState { get; }
		public IObservable<IBlipClientAuthenticationIdentity> CurrentAuthentication { get; }
		public IObservable<AuthenticationTicketUserPermission?> EffectivePermission { get; }
		public IObservable<bool> IsConnected { get; }
		public IObservable<X509Certificate2> LatestSeenAndValidatedCertificate { get; }
		public IObservable<BlipHelloFromService> LatestBlipHello { get; }
		public IObservable<BlipTransportTypeMessageFromService> LatestTransportType { get; }
		public IObservable<(IReadOnlyList<BlipMetric> Metrics, DateTime When)?> LatestKnownMetrics { get; }
		public IObservable<ImmutableList<string>> LogLines { get; }
		public IObservable<ReconstructedUpgradeStatus> LatestReconstructedUpgradeStatus { get; }

		/// <summary>
		/// A null payload yields null, clearing the observed status. Otherwise the envelope maps
		/// keys to separately serialized values, and each field is decoded on its own, so a missing
		/// or malformed field keeps its default while the rest still decode; an undecodable
		/// envelope throws out of this method.
		/// </summary>
		private ReconstructedUpgradeStatus DecodeUpgradeStatus(string statusID, byte[] results)
		{
			if (results == null)
			{
				return null;
			}

			var combined = MessagePackSerializer.Deserialize<CombinedUpgradeStatusEnvelope>(results);
			bool TryDecode<T>(string key, out T item)
			{
				item = default(T);
				try
				{
					// A key absent from the envelope gives null, reported as not decoded rather
					// than as an error.
					var bytesInValue = combined.Data.GetValueOrDefault(key);
					if (bytesInValue == null)
					{
						return false;
					}

					item = MessagePackSerializer.Deserialize<T>(bytesInValue);
					return true;
				}
				catch { }
				return false;
			}
			// The booleans are ignored; each out value is left at its default when its key is
			// missing or fails to decode.
			TryDecode("phase", out string phase);
			TryDecode("phaseTimingHistories", out List<PhaseTimingHistory> phaseTimingHistories);
			TryDecode("fromVersionWithTag", out string fromVersionWithTag);
			TryDecode("msiFileToUpgradeTo", out string msiFileToUpgradeTo);
			TryDecode("preMetrics", out MetricsAndHealth preMetrics);
			TryDecode("postMetrics", out MetricsAndHealth postMetrics);
			TryDecode("postRollbackMetrics", out MetricsAndHealth postRollbackMetrics);
			// The "state" entry is decoded as a string-to-string dictionary and passed as the last
			// constructor argument.
			TryDecode("state", out Dictionary<string, string> unknownDict);

			return new ReconstructedUpgradeStatus(statusID, phase, phaseTimingHistories, fromVersionWithTag, msiFileToUpgradeTo, preMetrics, postMetrics, postRollbackMetrics, unknownDict);
		}

		/// <summary>
		/// Repeating the current ID does nothing. A new ID stops the old subscription, clears the
		/// status to null and then subscribes, e.g. UpdateUp("a"), UpdateUp("a") joins once, and
		/// UpdateUp("b") then stops "a" first.
		/// </summary>
		public void UpdateUp(string upgradeStatusID)
		{
			if (_checker == null || _checker.UpgradeStatusID != upgradeStatusID)
			{
				if (_checker != null)
				{
					_checker.Stop();
					_latestReconstructedUpgradeStatus.Update(null);
				}

				// The callback captures this call's upgradeStatusID, so every decoded status
				// carries the ID its subscription was made for.
				_checker = new SignalRChecker(upgradeStatusID, _networkEnvironment.DirectoryServer, results => _latestReconstructedUpgradeStatus.Update(DecodeUpgradeStatus(upgradeStatusID, results)));
			}
		}

		private void MergeIncrementalChanges(BlipDataIncrementalUpdateMessage incrementalUpdateMessage, Guid connectionID)
		{
			// Called from the current communication's message handler whenever a data incremental
			// message arrives.
			_blipParameters.Log($"### Update Incremental; nodeID={Endpoint.NodeID}, tunnelID={Endpoint.TunnelID}, connectionID={connectionID}");
			_blipDataClient.ProcessIncremental(incrementalUpdateMessage, connectionID);
		}

		private void UpdateSnapshot(BlipDataSnapshotMessage snapshotMessage, Guid connectionID)
		{
			// Called from the current communication's message handler whenever a data snapshot
			// message arrives.
			_blipParameters.Log($"### Update Snapshot; nodeID={Endpoint.NodeID}, tunnelID={Endpoint.TunnelID}, connectionID={connectionID}");
			_blipDataClient.Process(snapshotMessage, connectionID);
		}

		/// <summary>
		/// Sends an operational Stop command to the service through the current transport; it does
		/// not close the local connection.
		/// </summary>
		public void Stop()
		{
			_currentBlipCommunication.Value.Stop();
		}

		public void StartUpgrade(string releaseID)
		{
			_currentBlipCommunication.Value.StartUpgrade(releaseID);
		}

		public void Start()
		{
			// WhenBlipDisconnected is passed as the callback, so each disconnect of a started
			// communication starts the retry loop.
			_currentBlipCommunication.Value.Start(_blipParameters, WhenBlipDisconnected);
		}

		public void Close()
		{
			// The current communication sets its closing flag before closing the transport, so the
			// resulting drop in IsConnected does not trigger a reconnect.
			_currentBlipCommunication.Value.CloseIntentionally();
		}

		/// <summary>
		/// Waits RetryPeriod, then publishes a new communication before starting it, so Piper moves
		/// subscribers to its streams before it produces values; passing itself again as the
		/// callback keeps retrying until a communication is closed intentionally or abandoned.
		/// </summary>
		private void WhenBlipDisconnected()
		{
			Task.Run(async () =>
			{
				await Task.Delay(_blipParameters.RetryPeriod);
				var communication = new BlipCommunication(this, _logger);
				_currentBlipCommunication.Update(communication);
				await communication.Start(_blipParameters, WhenBlipDisconnected);
			});
		}

		public void PerformAccountPairing(string pairingKey, bool remember)
		{
			_currentBlipCommunication.Value.PerformAccountPairing(pairingKey, remember);
		}

		public void PerformAccountUnpairing()
		{
			_currentBlipCommunication.Value.PerformAccountUnpairing();
		}

		public void TriggerCheckLicense()
		{
			_currentBlipCommunication.Value.TriggerCheckLicense();
		}

		public void SendBlipMessage<TMessage>(TMessage message) where TMessage : BlipMessageToService
		{
			_currentBlipCommunication.Value.SendBlipMessage(message);
		}

		/// <summary>
		/// Marking as abandoned only sets the communication's closing flags, which suppresses
		/// reconnects; it sends nothing and does not close the transport.
		/// </summary>
		public void RejectEndpointConnection()
		{
			_currentBlipCommunication.Value.MarkAsAbandoned();
		}

		/// <summary>
		/// Being superseded counts even if the current communication itself still looks open.
		/// </summary>
		public bool IsRejectedOrAbandoned => IsSuperseded || _currentBlipCommunication.Value.IsAbandonedOrClosed;

		/// <summary>
		/// Null when the connection is neither superseded nor abandoned or closed.
		/// </summary>
		internal string IsRejectedOrAbandonedTrace => IsSuperseded ? "has been superseded" : _currentBlipCommunication.Value.IsAbandonedOrClosedTrace;

		/// <summary>
		/// Holds one Subject per exact runtime message type, created on first publish or first
		/// subscription, whichever comes first, so early subscribers and later messages meet on the
		/// same subject.
		/// </summary>
		private class MessageCatcher<TBase>
		{
			private readonly object _lock = new object();
			private readonly Dictionary<Type, object> _subjects = new Dictionary<Type, object>();
			private readonly Dictionary<Type, Action<TBase>> _seeAsDerivedType = new Dictionary<Type, Action<TBase>>();

			/// <summary>
			/// SeeMessage looks this method up by its name through reflection, so the name must
			/// stay as it is.
			/// </summary>
			[System.Reflection.Obfuscation(Feature = "renaming")]
			private void SeeTypedMessage<T>(T msg) where T : TBase => GetSubject<T>().OnNext(msg);

			public void SeeMessage(TBase message)
			{
				lock (_lock)
				{
					var t = message.GetType();
					Action<TBase> specific;
					// The first message of a runtime type builds a delegate via MakeGenericMethod
					// and caches it; later messages of that type reuse it without reflection
					// lookups.
					if (!_seeAsDerivedType.TryGetValue(t, out specific))
					{
						var method = GetType().GetMethod("SeeTypedMessage", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
						var generic = method.MakeGenericMethod(t);
						specific = (TBase msg) => generic.Invoke(this, new object[] { msg });
						_seeAsDerivedType[t] = specific;
					}
					// OnNext runs while _lock is held, so subscribers are notified under the lock.
					specific(message);
				}
			}

			/// <summary>
			/// Takes no lock itself; both callers hold _lock.
			/// </summary>
			private Subject<T> GetSubject<T>() where T : TBase
			{
				var key = typeof(T);
				if (_subjects.TryGetValue(key, out object objSubject))
				{
					if (objSubject is Subject<T> subject)
					{
						return subject;
					}
				}
				var newSubject = new Subject<T>();
				_subjects[key] = newSubject;
				return newSubject;
			}

			public IObservable<TMessage> GetMessages<TMessage>() where TMessage : TBase
			{
				lock (_lock)
				{
					return GetSubject<TMessage>().AsObservable();
				}
			}
		}

		public bool IsSuperseded { get; private set; }

		/// <summary>
		/// Emits once per SupersededByNewerConnection call; nothing is replayed to later
		/// subscribers.
		/// </summary>
		public IObservable<Guid> SupersededByTunnelIDs => _supersededTunnel.AsObservable();

		/// <summary>
		/// IsSuperseded is set before notifying, so subscribers reacting to the new tunnel ID
		/// already see IsRejectedOrAbandoned as true; the current communication is then abandoned
		/// to stop further reconnects.
		/// </summary>
		public void SupersededByNewerConnection(Guid newTunnelID)
		{
			IsSuperseded = true;
			_supersededTunnel.OnNext(newTunnelID);
			RejectEndpointConnection();
		}

		/// <summary>
		/// Values shared by all communications of one EndpointConnection.
		/// </summary>
		private class BlipCommunicationParameters
		{
			private readonly EndpointConnection _endpointConnection;
			private readonly Func<Guid?, ICurrentValue<IBlipClientAuthenticationHandler>> _authenticationHandlerFactory;
			private readonly Action<string> _messageLogger;

			public BlipCommunicationParameters(EndpointConnection endpointConnection, ushort? overridePortForLoopback, Func<Guid?, ICurrentValue<IBlipClientAuthenticationHandler>> authenticationHandlerFactory, BlipObvilinNetworkEnvironment networkEnvironment, TimeSpan retryPeriod, Action<string> messageLogger)
			{
				_endpointConnection = endpointConnection;
				_authenticationHandlerFactory = authenticationHandlerFactory;
				_messageLogger = messageLogger;
				OverridePortForLoopback = overridePortForLoopback;
				NetworkEnvironment = networkEnvironment;
				RetryPeriod = retryPeriod;
				// Target is parsed from the endpoint's IP address only when an IPEndPoint exists;
				// otherwise it stays null, and Start reports the target as a relay.
				if (_endpointConnection.Endpoint.IPEndPoint is var i && i != null)
				{
					Target = ObvilinServiceTarget.TryParse(i.Address.ToString());
				}
				AccountID = _endpointConnection.Endpoint.SignedData.LinkedAccountID;
			}

			public Guid? AccountID { get; }
			public Guid? NodeID { get; }

			public void Log(string log) => _messageLogger?.Invoke(log);

			public ObvilinServiceTarget Target { get; }
			public ushort? OverridePortForLoopback { get; }
			public BlipObvilinNetworkEnvironment NetworkEnvironment { get; }
			public TimeSpan RetryPeriod { get; }

			/// <summary>
			/// Called once per Start, so each communication gets the handler returned for the same
			/// AccountID.
			/// </summary>
			public ICurrentValue<IBlipClientAuthenticationHandler> MakeAuthenticationHandler()
			{
				return _authenticationHandlerFactory(AccountID);
			}
		}

		/// <summary>
		/// One connection attempt; it is never restarted, and a reconnect builds a new instance
		/// whose state values start empty again.
		/// </summary>
		private class BlipCommunication : IHasPiperSource<BlipMessageFromService>
		{
			private readonly EndpointConnection _endpointConnection;
			private readonly Action<string> _logger;
			private bool _started;
			/// <summary>
			/// Assigned inside Start's background task, so it is null until the transport or tunnel
			/// has been set up; the command methods below require it.
			/// </summary>
			private IBlipMessageHandlerTransport _activeHandlerTransport;
			/// <summary>
			/// Lets IsAbandonedOrClosed tell "not yet created" (still usable) apart from "created
			/// and later gone".
			/// </summary>
			private bool _activeHandlerTransportHasEverBeenCreated;
			private bool _intentionallyClosing;
			private readonly ChannelLogReader _channelLogReader = new ChannelLogReader();
			private IDisposable _disconnectionDetectionDisposable;

			private MutableCurrentValue<(IReadOnlyList<BlipMetric> Metrics, DateTime When)?> _latestKnownMetrics = new MutableCurrentValue<(IReadOnlyList<BlipMetric> Metrics, DateTime When)?>(null);
			private MutableCurrentValue<BlipHelloFromService> _latestBlipHello = new MutableCurrentValue<BlipHelloFromService>(null);
			private MutableCurrentValue<BlipTransportTypeMessageFromService> _latestTransportType = new MutableCurrentValue<BlipTransportTypeMessageFromService>(null);
			private MutableCurrentValue<X509Certificate2> _latestSeenAndValidatedCertificate = new MutableCurrentValue<X509Certificate2>(null);
			private MutableCurrentValue<bool> _isConnected = new MutableCurrentValue<bool>(false);
			private MutableCurrentValue<IBlipClientAuthenticationIdentity> _authenticationIdentity = new MutableCurrentValue<IBlipClientAuthenticationIdentity>(null);
			private SerialCurrentValue<AuthenticationTicketUserPermission?> _effectivePermission = new SerialCurrentValue<AuthenticationTicketUserPermission?>(null);
			private MutableCurrentValue<string> _latestState = new MutableCurrentValue<string>(null);
			private MutableCurrentValue<string> _endpointText = new MutableCurrentValue<string>(null);
			private readonly MessageCatcher<BlipMessageFromService> _messageCatcher = new MessageCatcher<BlipMessageFromService>();
			private bool _markedAsAbandoned;

			public BlipCommunication(EndpointConnection endpointConnection, Action<string> logger)
			{
				_endpointConnection = endpointConnection;
				_logger = logger;
			}

			internal IObservable<ImmutableList<string>> LogLines => _channelLogReader.ListItems;

			/// <summary>
			/// Starts the log reader, installs the disconnect watcher, then sets up the transport
			/// on a background task, so this method returns before any connection is made.
			/// </summary>
			public async Task Start(BlipCommunicationParameters parameters, Action whenDisconnected)
			{
				_channelLogReader.ReadLogs();
				_started = true;
				IDiscoveredEndpoint endpoint = _endpointConnection.Endpoint;
				string message = string.Format("blipcomm## connect to {0}; node {1} tunnel={2}", new object[]
					{
						parameters.Target?.AsURLHostnamePortion ?? "relay",
						endpoint.NodeID,
						endpoint.TunnelID
					});
				parameters.Log(message);

				// Scan pairs each value with the previous one as (now, prev), starting from
				// (false, false); only a true-to-false change passes, and FirstAsync limits the
				// callback to one per communication. E.g. false, true, true, false yields
				// (false,false), (true,false), (true,true), (false,true), firing on the last; a
				// communication that never reports true never calls it.
				_disconnectionDetectionDisposable = _isConnected.AsObservable()
					.Do(isc => System.Console.WriteLine($"is connected changed: {isc}"))
					.Scan((false, false), (acc, newNow) => (newNow, acc.Item1))
					.Do(v => System.Console.WriteLine($"is connected: prev: {v.Item2} now {v.Item1}"))
					.Where(t => t.Item2 && !t.Item1).FirstAsync()
					.Subscribe(v =>
					{
						// An intentional close or abandonment suppresses the reconnect.
						if (_intentionallyClosing)
						{
							return;
						}

						whenDisconnected();
					});

				Task.Run(async () =>
				{
					var target = parameters.Target;
					_endpointText.Update(target?.AsURLHostnamePortion ?? "?? relay ??");
					var authenticationHandler = parameters.MakeAuthenticationHandler();
					// Checked in order; any message type not matched by these cases falls through
					// to the message catcher for typed subscribers.
					var messageHandler = new BlipMessageHandler(authenticationHandler, async (incomingMessage) =>
					{
						if (incomingMessage is BlipUpdateDataSnapshotMessageFromService receivedData)
						{
							_endpointConnection.UpdateSnapshot(receivedData.SnapshotMessage, receivedData.ConnectionID);
						}
						else if (incomingMessage is BlipUpdateDataIncrementalMessageFromService incrementalChangeData)
						{
							_endpointConnection.MergeIncrementalChanges(incrementalChangeData.IncrementalUpdateMessage, incrementalChangeData.ConnectionID);
						}
						else if (incomingMessage is BlipHelloFromService helloMessage)
						{
							// A hello carries metrics too, so it refreshes the metrics and their
							// UTC timestamp as well as the latest hello.
							_latestKnownMetrics.Update((helloMessage.Metrics, DateTime.UtcNow));
							_latestBlipHello.Update(helloMessage);
						}
						else if (incomingMessage is BlipTransportTypeMessageFromService transportTypeMessage)
						{
							_latestTransportType.Update(transportTypeMessage);
						}
						else if (incomingMessage is BlipForwardedLog forwardedLog)
						{
							// Formats as "[yyyy-MM-dd HH:mm:ss] <level> message" before queuing on
							// the log channel.
							var strToWrite = $"[{forwardedLog.Timestamp:yyyy-MM-dd HH:mm:ss}] <{forwardedLog.LogLevel}> {forwardedLog.LogMessage}";
							_channelLogReader.TryWrite(strToWrite);
						}
						else if (incomingMessage is BlipMetricList metricsList)
						{
							parameters.Log($"### Update MetricList; nodeID={_endpointConnection.Endpoint.NodeID}, tunnelID={_endpointConnection.Endpoint.TunnelID}");
							_latestKnownMetrics.Update((metricsList.Metrics, DateTime.UtcNow));
						}
						else
						{
							_messageCatcher.SeeMessage(incomingMessage);
						}
					});
					// UDP endpoints get a direct websocket client; relay-tunnel endpoints reuse a
					// shared tunnel, and any other endpoint type leaves the transport unset.
					if (_endpointConnection.Endpoint.EndpointType == DiscoveredEndpointType.Udp)
					{
						// The loopback override from the constructor wins over the announced
						// BlipPort.
						var port = parameters.OverridePortForLoopback ?? _endpointConnection.Endpoint.SignedData.BlipPort;
						parameters.Log($"port## overrideportforloopback? {parameters.OverridePortForLoopback}; port={port}");
						var (client, blipClientTransport, authX) = ConfiguredBlipClient.Get(target, port, parameters.NetworkEnvironment, messageHandler, parameters.Log);
						_activeHandlerTransport = blipClientTransport;
						_activeHandlerTransportHasEverBeenCreated = true;

						client.LatestSeenAndValidatedCertificate.Populate(_latestSeenAndValidatedCertificate);
						client.Client.CurrentState.AsObservable().Select(state => state.ToString()).Populate(_latestState);
						// Connected means the websocket state is Open; every state change is
						// logged with its result through LogReturn.
						client.Client.CurrentState.AsObservable().Select(state => state == WebSocketState.Open ? LogReturn(true, $"SetConnected## {parameters.NodeID} udp") : LogReturn(false, $"SetConnected## {parameters.NodeID} udp")).Populate(_isConnected);

						parameters.Log($"endpoint## {parameters.NodeID} about to connect...");
						// Permission and identity are published only after Connect returns.
						await client.Client.Connect(parameters.RetryPeriod);
						
						parameters.Log($"endpoint## {parameters.NodeID} connected!");
						_effectivePermission.Succeed(authX.EffectivePermission);
						parameters.Log($"endpoint## {parameters.NodeID} effective permission {authX.EffectivePermission.Value}");
						BlipMessageHandling.HandlePostAuth(authX, identity =>
						{
							parameters.Log($"endpoint## {parameters.NodeID} identity = {ObjectDumper.DumpObjectToString(identity)}");
							_authenticationIdentity.Update(identity);
						});

					}
					else if (_endpointConnection.Endpoint.EndpointType == DiscoveredEndpointType.RelayTunnel)
					{
						// Without a tunnel ID nothing is set up, and the effective permission
						// stays at its initial value.
						if (_endpointConnection.Endpoint.TunnelID is Guid tunnelID)
						{
							parameters.Log($"$$$ establishing new relay tunnel, tunnel ID from endpoint = {tunnelID}");
							TunnelSubDispatcher<TunneledBaseMessage, TunneledBlipMessage> tunnel = EndpointConnectionManager.Shared.GetTunnel(tunnelID, _endpointConnection.Endpoint.NodeID);
							if (tunnel != null)
							{
								parameters.Log($"$$$ got relay tunnel with tunnel ID  = {tunnel.TunnelID}, other node = {tunnel.OtherTunnelParticipantInfo.NodeID}");
								tunnel.CurrentState.AsObservable().Select(state => state.ToString()).Populate(_latestState);
								// Connected means the tunnel has reached Ready.
								tunnel.CurrentState.AsObservable().Select(state => state == TunnelDispatcherState.Ready).Populate(_isConnected);
								_activeHandlerTransport = new BlipMessageHandlerRelayTunnelTransport(tunnel, msg => parameters.Log(msg));
								_activeHandlerTransportHasEverBeenCreated = true;
								var authX = BlipMessageHandling.HandleMessages(messageHandler, _activeHandlerTransport);
								parameters.Log($"$$$ tunnel {tunnel.TunnelID}¤¤¤ effective permission {authX.EffectivePermission.Value}");
								_effectivePermission.Succeed(authX.EffectivePermission);
								BlipMessageHandling.HandlePostAuth(authX, identity =>
								{
									parameters.Log($"$$$ tunnel {tunnel.TunnelID}¤¤¤ identity = {ObjectDumper.DumpObjectToString(identity)}");
									_authenticationIdentity.Update(identity);
								});
							}
							else
							{
								// A missing tunnel still completes the permission, with null.
								_effectivePermission.Succeed(null);
							}
						}
					}
				});

				// Logs the description with the value and passes the value through, so it can sit
				// inside a Select.
				bool LogReturn(bool b, string descr)
				{
					parameters.Log($"{descr} -> {b}");
					return b;
				}
			}

			internal IObservable<(IReadOnlyList<BlipMetric> Metrics, DateTime When)?> LatestKnownMetrics => _latestKnownMetrics.AsObservable();

			internal IObservable<BlipHelloFromService> LatestBlipHello => _latestBlipHello.AsObservable();

			internal IObservable<BlipTransportTypeMessageFromService> LatestTransportType => _latestTransportType.AsObservable();

			internal IObservable<X509Certificate2> LatestSeenAndValidatedCertificate => _latestSeenAndValidatedCertificate.AsObservable();

			/// <summary>
			/// Writes every emission to the console as it passes through.
			/// </summary>
			internal IObservable<bool> IsConnected => _isConnected.AsObservable().Do(isConn => { System.Console.WriteLine($"isConn = {isConn}"); });
			internal IObservable<IBlipClientAuthenticationIdentity> CurrentAuthentication => _authenticationIdentity.AsObservable().Do(isAuth => { System.Console.WriteLine($"isAuth = {isAuth}"); });

			internal IObservable<AuthenticationTicketUserPermission?> EffectivePermission => _effectivePermission.AsObservable();

			internal IObservable<string> LatestState => _latestState.AsObservable();

			internal IObservable<string> EndpointText => _endpointText.AsObservable();

			/// <summary>
			/// Like the other command methods, this requires the transport created in Start's
			/// background task.
			/// </summary>
			public void Stop()
			{
				_activeHandlerTransport.EnqueueMessage(new BlipOperationalCommandMessageToService(BlipOperationalCommand.Stop, ""));
			}

			public void StartUpgrade(string releaseID)
			{
				_activeHandlerTransport.EnqueueMessage(new BlipOperationalCommandMessageToService(BlipOperationalCommand.Upgrade, releaseID));
			}


			/// <summary>
			/// True once closing or abandoned; otherwise the transport's IsClosed if it exists,
			/// else whether one was ever created, so a communication whose transport is not set up
			/// yet reports false.
			/// </summary>
			public bool IsAbandonedOrClosed => (!_intentionallyClosing) ? (_activeHandlerTransport?.IsClosed ?? _activeHandlerTransportHasEverBeenCreated) : true;

			/// <summary>
			/// Gives the reason behind IsAbandonedOrClosed as text, and null when none applies.
			/// </summary>
			internal string IsAbandonedOrClosedTrace
			{
				get
				{
					if (_intentionallyClosing)
					{
						return _markedAsAbandoned ? "intentionally closing + marked as abandoned" : "intentionally closing";
					}
					if (_activeHandlerTransport?.IsClosed ?? false)
					{
						return "transport is closed";
					}

					if (_activeHandlerTransport == null && _activeHandlerTransportHasEverBeenCreated)
					{
						return "transport now doesn't exist, and has been previously created (!?)";
					}

					return null;
				}
			}

			/// <summary>
			/// Sets the closing flag too, so the disconnect watcher will not reconnect; the
			/// transport is left open.
			/// </summary>
			public void MarkAsAbandoned()
			{
				_markedAsAbandoned = true;
				_intentionallyClosing = true;
			}

			public void CloseIntentionally()
			{
				// The flag is set before closing so the disconnect watcher sees it when
				// IsConnected drops.
				_intentionallyClosing = true;
				_activeHandlerTransport.CloseIntentionally();
			}

			public void PerformAccountPairing(string pairingKey, bool remember)
			{
				_activeHandlerTransport.EnqueueMessage(new BlipPairWithAccountMessageToService(pairingKey, remember));
			}

			public void PerformAccountUnpairing()
			{
				_activeHandlerTransport.EnqueueMessage(new BlipUnpairWithAccountMessageToService(true));
			}

			public void TriggerCheckLicense()
			{
				_activeHandlerTransport.EnqueueMessage(new BlipTriggerLicenseCheckMessageToService(false));
			}

			public void SendBlipMessage<TMessage>(TMessage message) where TMessage: BlipMessageToService
			{
				_activeHandlerTransport.EnqueueMessage(message);
			}

			/// <summary>
			/// Subscribes to the catcher's subject for exactly this type; Piper re-invokes this on
			/// each reconnect.
			/// </summary>
			public IObservable<TMessage> GetMessages<TMessage>() where TMessage: BlipMessageFromService => _messageCatcher.GetMessages<TMessage>();
		}
	}
}
