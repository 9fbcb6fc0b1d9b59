/*
 * Keeps one shared EndpointConnection per discovered endpoint and tracks tunnel dispatchers so
 * relay connections can find the tunnel they use. Connections are held in three maps chosen by
 * endpoint type. Direct UDP ones are split by whether they were discovered over loopback and keyed
 * by node ID, and relay ones are keyed by tunnel ID. GetConnection creates a connection on first
 * request and returns the same instance afterwards until InvalidateRejectedConnection removes it.
 * DetectTunnel and TunnelReplacedOlderTunnel record tunnel knowledge that GetTunnel reads, and one
 * lock guards every map.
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
    internal class EndpointConnectionManager
    {
        /// <summary>
        /// Process-wide instance, so every caller that goes through it shares the same connection
        /// and tunnel bookkeeping.
        /// </summary>
        public static EndpointConnectionManager Shared { get; } = new EndpointConnectionManager();

        /// <summary>
        /// Handed to every connection created here. It buffers requests until
        /// SetStoredAuthenticationTokenPerAccountIDSource supplies the real source, so connections
        /// created earlier still receive tokens once that source is set.
        /// </summary>
        readonly PlaceholderStoredAuthenticationTokenPerAccountIDSource _authenticationTokenPerAccountIDSource = new PlaceholderStoredAuthenticationTokenPerAccountIDSource();
        readonly Dictionary<Guid, EndpointConnection> _directConnections = new Dictionary<Guid, EndpointConnection>();
        readonly Dictionary<Guid, EndpointConnection> _directLoopbackConnections = new Dictionary<Guid, EndpointConnection>();
        readonly Dictionary<Guid, EndpointConnection> _relayTunnelConnections = new Dictionary<Guid, EndpointConnection>();
        readonly object _lock = new object();
        readonly Dictionary<Guid, TunnelSubDispatcher<TunneledBaseMessage,TunneledBlipMessage>> _knownTunnelBlipDispatchers = new Dictionary<Guid, TunnelSubDispatcher<TunneledBaseMessage, TunneledBlipMessage>>();
        /// <summary>
        /// Maps the other participant's node ID to the most recently detected tunnel ID for that
        /// node.
        /// </summary>
        readonly Dictionary<Guid, Guid> _knownTunnelIDsForTunnelToNodeID = new Dictionary<Guid, Guid>();
        /// <summary>
        /// Read when a connection is created and passed into it, so SetLogger only affects
        /// connections created afterwards; while it is null nothing is logged.
        /// </summary>
        private Action<string> _logger;

        internal void SetLogger(Action<string> logger)
        {
            _logger = logger;
        }

        internal void SetStoredAuthenticationTokenPerAccountIDSource(IStoredAuthenticationTokenPerAccountIDSource source)
        {
            _authenticationTokenPerAccountIDSource.SetActualSource(source);
        }

        public EndpointConnection GetConnection(IDiscoveredEndpoint discoveredEndpoint, BlipObvilinNetworkEnvironment blipObvilinNetworkEnvironment)
        {
            // The map and key must be chosen the same way here and in
            // InvalidateRejectedConnection, otherwise a rejection would miss the stored entry.
            // Non-UDP endpoints rely on TunnelID having a value.
            var dictionaryToUse = discoveredEndpoint.EndpointType == DiscoveredEndpointType.Udp
                ? (discoveredEndpoint.DiscoveredFromLoopback ? _directLoopbackConnections : _directConnections)
                : _relayTunnelConnections;
            var dictionaryKey = discoveredEndpoint.EndpointType == DiscoveredEndpointType.Udp
                ? discoveredEndpoint.NodeID
                : discoveredEndpoint.TunnelID.Value;
            lock (_lock)
            {
                // Lookup and insert happen under one lock so two callers asking for the same
                // endpoint get one instance. blipObvilinNetworkEnvironment is only used when a new
                // connection is built and is ignored for an existing one.
                var existingEndpointConnection = dictionaryToUse.GetValueOrDefault(dictionaryKey);
                if (existingEndpointConnection == null)
                {
                    existingEndpointConnection = new EndpointConnection(discoveredEndpoint, _authenticationTokenPerAccountIDSource, blipObvilinNetworkEnvironment, _logger);
                    _logger?.Invoke($"EPC# create new endpoint connection {existingEndpointConnection.UniqueID} for node ID {discoveredEndpoint.NodeID}; type {discoveredEndpoint.EndpointType}");
                    dictionaryToUse[dictionaryKey] = existingEndpointConnection;
                }

                return existingEndpointConnection;
            }
        }

        /// <summary>
        /// Does not dispose of the endpoint connection as they're still all connecting and are doing so on the same thread until now.
        /// The handler will stop its own service.
        /// </summary>
        public void InvalidateRejectedConnection(IDiscoveredEndpoint discoveredEndpoint, EndpointConnection endpointConnection)
        {
            var dictionaryToUse = discoveredEndpoint.EndpointType == DiscoveredEndpointType.Udp
                ? (discoveredEndpoint.DiscoveredFromLoopback ? _directLoopbackConnections : _directConnections)
                : _relayTunnelConnections;
            var dictionaryKey = discoveredEndpoint.EndpointType == DiscoveredEndpointType.Udp
                ? discoveredEndpoint.NodeID
                : discoveredEndpoint.TunnelID.Value;
            lock (_lock)
            {
                var existingEndpointConnection = dictionaryToUse.GetValueOrDefault(dictionaryKey);
                // Removes the entry only if it is this exact connection, so a replacement stored
                // later under the same key survives. If A is rejected after B has taken its key, B
                // stays.
                if (existingEndpointConnection == endpointConnection)
                {
                    _logger?.Invoke($"EPC# reject endpoint connection {existingEndpointConnection.UniqueID} for node ID {discoveredEndpoint.NodeID}; type {discoveredEndpoint.EndpointType}");
                    // Now it can drop off assuming no one else is holding onto it and the disposer will be called.
                    dictionaryToUse.Remove(dictionaryKey);
                }
            }
        }


        public void DetectTunnel(Guid tunnelID, TunnelSubDispatcher<TunneledBaseMessage, TunneledBlipMessage> blipDispatcher)
        {
            lock (_lock)
            {
                // Re-detection for the same node overwrites this mapping, so the newest tunnel
                // wins; the older dispatcher stays registered under its own tunnel ID.
                _knownTunnelIDsForTunnelToNodeID[blipDispatcher.OtherTunnelParticipantInfo.NodeID] = tunnelID;
                _knownTunnelBlipDispatchers[tunnelID] = blipDispatcher;
            }
        }

        public TunnelSubDispatcher<TunneledBaseMessage, TunneledBlipMessage> GetTunnel(Guid endpointTunnelID, Guid otherNodeID)
        {
            lock (_lock)
            {
                // Prefers the newest tunnel known for the other node, then falls back to the
                // dispatcher registered under the endpoint's own tunnel ID, and returns null if
                // neither is known. Example: the endpoint announced T1 and DetectTunnel later saw
                // T2 for the same node, so T2's dispatcher is returned.
                if (_knownTunnelIDsForTunnelToNodeID.TryGetValue(otherNodeID, out var realIDOfNewTunnel)
                    && _knownTunnelBlipDispatchers.TryGetValue(realIDOfNewTunnel, out var knownTunnel))
                {
                    return knownTunnel;
                }
                else if (_knownTunnelBlipDispatchers.TryGetValue(endpointTunnelID, out var seenTunnel))
                {
                    return seenTunnel;
                }
            }
            return null;
        }

        public void TunnelReplacedOlderTunnel(Guid oldTunnelID, Guid newTunnelID)
        {
            lock (_lock)
            {
                // If no relay connection is stored under the old tunnel ID, nothing is notified.
                if (_relayTunnelConnections.TryGetValue(oldTunnelID, out var oldTunnel))
                {
                    oldTunnel.SupersededByNewerConnection(newTunnelID);
                }

                _relayTunnelConnections.TryGetValue(newTunnelID, out var newTunnel);
            }
        }
    }
}
