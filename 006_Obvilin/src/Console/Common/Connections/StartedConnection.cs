/*
 * The constructor runs in a fixed order. It sets the account groups on the service, starts the
 * connection, and captures the connection's metrics, status and log streams. It then derives the
 * first relay-connected server and finally redirects the service's serial current values to the
 * connection's streams. As a result, the console sees live connection state through values the
 * service already holds. Most other members hand commands such as pairing, license checks,
 * upgrades and blip messages straight to the wrapped connection.
 */
using NodaTime;
using Sodium;
using Obvilin.Console.Common;
using Obvilin.Password;
using Obvilin.RelayCommunicationCommon;
using Obvilin.RelayNode.NodeClientCommon;
using Obvilin.Service.Shared;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Net.WebSockets;
using Microsoft.AspNetCore.SignalR.Client;
using Obvilin.Backend.Client;
using System.Security.Cryptography.X509Certificates;
using Obvilin.BlipData.Common;
using DynamicData;
using Obvilin.BlipData.ObvilinService.Client;
using LogRouting;
using System.Security.Cryptography;
using Obvilin.Service.Shared.Protocol;
using System.Net.Http;

namespace Obvilin.Console.Common.Connections
{
    /// <summary>
    /// Live wrapper that starts an endpoint connection and wires its streams into the
    /// AvailableObvilinService shown to the console.
    /// </summary>
    internal class StartedConnection : IServiceConfigurationConnection
    {
        readonly EndpointConnection _endpointConnection;
        readonly CompositeDisposable _compositeDisposable;
        readonly ICurrentValue<RelayConnectedServer> _firstRelayConnectedServer;

        /// <summary>
        /// The same value is also assigned to the service, so the wrapper and the service report
        /// identical account groups.
        /// </summary>
        public ICurrentValue<EndpointAccountGroup> EndpointAccountGroups { get; }
        public ICurrentValue<RelayConnectedServer> CurrentRelayConnectedServer => _firstRelayConnectedServer;
        public string DebugConnectionIdentity => _endpointConnection.UniqueID + " " + _endpointConnection.AvailableObvilinService.ConnectionType;
        public ICurrentValue<UdpAnnouncementSignedDataModel> MostRecentAnnouncementInfo { get; }

        public StartedConnection(EndpointConnection endpointConnection, ICurrentValue<EndpointAccountGroup> endpointAccountGroups)
        {
            EndpointAccountGroups = endpointAccountGroups;
            endpointConnection.AvailableObvilinService.EndpointAccountGroups = endpointAccountGroups;
            _endpointConnection = endpointConnection;
            MostRecentAnnouncementInfo = _endpointConnection.MostRecentAnnouncementInfo;
            LogLines = _endpointConnection.LogLines;
            _compositeDisposable = new CompositeDisposable();
            // Start runs before LatestKnownMetrics and ReadableConnectionStatus are read from the
            // connection and before any stream is forwarded to the service.
            _endpointConnection.Start();

            LatestKnownMetrics = _endpointConnection.LatestKnownMetrics;
            ReadableConnectionStatus = _endpointConnection.ReadableConnectionStatus;

            // Connect().ToCollection() emits the whole cache on each change, so this always tracks
            // whichever server is first. FirstOrDefault yields null while the cache is empty.
            var firstRelayConnectedServerSource = _endpointConnection.BlipDataModel.Status.RelayLink.RelayConnectedServers.ObservableCache.Connect().ToCollection().Select(c => c.FirstOrDefault());
            _firstRelayConnectedServer = firstRelayConnectedServerSource.ToCurrentValue();

            // Runs last, after every field and property of this wrapper has been assigned, because
            // it hands this wrapper itself to the service.
            ForwardStreamsTo(_endpointConnection.AvailableObvilinService);
        }

        public AvailableObvilinService AvailableObvilinService => _endpointConnection.AvailableObvilinService;

        public void TriggerCheckLicense()
        {
            _endpointConnection.TriggerCheckLicense();
        }

        public void PerformAccountUnpairing()
        {
            _endpointConnection.PerformAccountUnpairing();
        }

        public IObservable<(IReadOnlyList<BlipMetric>, DateTime)?> LatestKnownMetrics { get; }

        public void PerformAccountPairing(string pairingKey, bool remember)
        {
            _endpointConnection.PerformAccountPairing(pairingKey, remember);
        }

        /// <summary>
        /// Each SerialCurrentValue target receives an observable through Succeed and is switched to
        /// this connection's stream. Because the method is public, it can also be called with
        /// another service, which then follows this connection as well.
        /// </summary>
        public void ForwardStreamsTo(AvailableObvilinService availableObvilinService)
        {
            ForwardStream(e => e.LatestReconstructedUpgradeStatus, availableObvilinService._latestReconstructedUpgradeStatus);
            ForwardStream(e => e.EndpointText, availableObvilinService._endpointText);
            ForwardStream(e => e.LatestKnownMetrics, availableObvilinService._latestKnownMetrics);
            ForwardStream(e => e.LatestBlipHello, availableObvilinService._latestBlipHello);
            ForwardStream(e => e.LatestTransportType, availableObvilinService._latestTransportType);
            ForwardStream(e => e.LatestSeenAndValidatedCertificate, availableObvilinService._latestSeenAndValidatedCertificate);
            ForwardStream(e => e.IsConnected, availableObvilinService._isConnected);
            ForwardStream(e => e.LatestState, availableObvilinService._latestState);
            ForwardStream(e => e.CurrentAuthentication, availableObvilinService._authenticatedIdentity);
            ForwardStream(e => e.EffectivePermission, availableObvilinService._effectiveUserPermission);
            availableObvilinService._latestKnownMetrics.Succeed(LatestKnownMetrics);
            availableObvilinService._logLines.Succeed(LogLines);
            // Unlike the streams above, these two are set as plain values through Update: the
            // service stores this connection's data model and uses this wrapper as its
            // configuration endpoint.
            availableObvilinService._dataModel.Update(_endpointConnection.BlipDataModel);
            availableObvilinService._currentServiceConfigurationEndpoint.Update(this);
            availableObvilinService._readableConnectionStatus.Succeed(_endpointConnection.ReadableConnectionStatus);
        }

        public IObservable<ILampStatus> ReadableConnectionStatus { get; }
        public IObservable<ImmutableList<string>> LogLines { get; }

        public IObservable<TBlip> GetMessageSequence<TBlip>() where TBlip : BlipMessageFromService
        {
            return _endpointConnection.GetPipedMessageSequence<TBlip>();
        }
        public void UpdateUp(string upgradeStatusID)
        {
            _endpointConnection.UpdateUp(upgradeStatusID);
        }
        public void Stop()
        {
            _endpointConnection.Stop();
        }
        public void StartUpgrade(string releaseID)
        {
            _endpointConnection.StartUpgrade(releaseID);
        }
        public void UpdateMaxMind(BlipChangeMaxMindSettingsMessageToService blipChangeMaxMindSettingsMessageToService)
        {
            _endpointConnection.SendBlipMessage(blipChangeMaxMindSettingsMessageToService);
        }
        public void AskForRTT()
        {
            _endpointConnection.SendBlipMessage(new BlipMeasureRelayRTTMessageToService(false));
        }
        public void SendMessage<TBlip>(TBlip blip) where TBlip : BlipMessageToService
        {
            _endpointConnection.SendBlipMessage(blip);
        }

        /// <summary>
        /// Takes a selector rather than a stream so each call names one property of the wrapped
        /// connection; Succeed then redirects the target to that stream.
        /// </summary>
        private void ForwardStream<TObs>(Func<EndpointConnection, IObservable<TObs>> source, SerialCurrentValue<TObs> serialCurrentValue)
        {
            serialCurrentValue.Succeed(source(_endpointConnection));
        }
    }
}
