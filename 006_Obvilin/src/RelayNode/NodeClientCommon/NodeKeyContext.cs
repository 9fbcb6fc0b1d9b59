/*
 * Resolves the RSA public key of a relay node by its node ID, caching keys in memory until each
 * one's expiry time. On a cache miss it asks the directory service for that node's key within an
 * account. The reply is trusted only if the key the server reports matches this node's own current
 * intermediate-certificate key and the signed node list verifies against it. Every unexpired node
 * in a verified list is then cached, which can fill entries for nodes that were not requested. A
 * single lock guards the cache but is not held across the directory call.
 */
using Obvilin.Backend.Client;
using Obvilin.RelayCommunicationCommon;
using Obvilin.Service.Shared;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;

namespace Obvilin.RelayNode.NodeClientCommon
{
    internal class NodeKeyContext<TNodeIdentity, TNodeIdentityCertificates> : INodeKeyContext<TNodeIdentity, TNodeIdentityCertificates>
        where TNodeIdentity: INodeIdentity<TNodeIdentityCertificates> where TNodeIdentityCertificates: class, INodeIdentityCertificates 
    {
        /// <summary>
        /// Assigned only in the constructor.
        /// </summary>
        private IObvilinDirectoryService<TNodeIdentity, TNodeIdentityCertificates> _obvilinDirectoryService;
        /// <summary>
        /// Read through Value at each directory query, so every lookup sends whatever ticket list
        /// is current at that moment.
        /// </summary>
        private readonly ICurrentValue<IReadOnlyList<AuthenticationTicket>> _currentAuthenticationTickets;
        /// <summary>
        /// Guarded by _lock. Entries are added or overwritten, and an entry whose NotAfter has
        /// passed is removed on lookup.
        /// </summary>
        private readonly Dictionary<System.Guid, KnownItem> _knownItems = new Dictionary<System.Guid, KnownItem>();
        private readonly object _lock = new object();

        public NodeKeyContext(IObvilinDirectoryService<TNodeIdentity, TNodeIdentityCertificates> obvilinDirectoryService, ICurrentValue<IReadOnlyList<AuthenticationTicket>> currentAuthenticationTickets)
        {
            _obvilinDirectoryService = obvilinDirectoryService;
            _currentAuthenticationTickets = currentAuthenticationTickets;
        }

        /// <summary>
        /// Immutable cache entry pairing a node's RSA key with the instant it stops being valid.
        /// </summary>
        class KnownItem
        {
            public KnownItem(System.Guid nodeID, RSA publicKey, System.DateTime notAfter)
            {
                NodeID = nodeID;
                PublicKey = publicKey;
                NotAfter = notAfter;
            }

            public System.Guid NodeID { get; }
            public RSA PublicKey { get; }
            public System.DateTime NotAfter { get; }
        }

        /// <summary>
        /// Returns null when any check fails: no reply, an unsuccessful reply, a key mismatch, a
        /// signature failure, or a verified list that has no unexpired entry for nodeID.
        /// </summary>
        public async Task<RSA> GetPublicKeyAssociatedWithNode(System.Guid nodeID, TNodeIdentity nodeIdentity, System.Guid accountID, RelayNodeType relayNodeType)
        {
            // The lock is released before the await, since C# forbids awaiting inside a lock body.
            lock (_lock)
            {
                if (_knownItems.TryGetValue(nodeID, out var knownItem))
                {
                    // Strict comparison: an entry whose NotAfter equals the current time counts as
                    // expired, matching the <= skip applied when filling the cache.
                    if (knownItem.NotAfter > System.DateTime.UtcNow)
                    {
                        return knownItem.PublicKey;
                    }
                    // The expired entry is dropped, and the code falls through to a fresh
                    // directory query.
                    _knownItems.Remove(nodeID);
                }
            }

            RSA found = null;

            // Only nodeID is requested, but the reply may list other nodes as well. Two concurrent
            // misses each query the directory, and the later write to the cache wins.
            var result = await _obvilinDirectoryService.GetKeysInAccountAsync(nodeIdentity, accountID, relayNodeType, _currentAuthenticationTickets.Value, new[] { nodeID });
            if(result != null)
            {
                // Item1 is the service's success flag and Item2 the signed payload.
                if(result.Value.Item1)
                {
                    var data = result.Value.Item2;
                    if(data != null)
                    {
                        var currentPublicKey = nodeIdentity.NodeIdentityCertificates.GetPublicKeyOfIntermediateCertificate();
                        if (currentPublicKey != null)
                        {
                            var nodeIdentityPublicKeyOfCurrentIntermediateCert = currentPublicKey.Value.Item1;
                            var nodeIdentityRsaOfCurrentIntermediateCert = currentPublicKey.Value.Item2;
                            var publicKeyFromServer = data.PublicKey;
                            // Byte-for-byte comparison. If the server's key differs from this
                            // identity's current intermediate key, nothing is cached and null is
                            // returned.
                            if (nodeIdentityPublicKeyOfCurrentIntermediateCert.SequenceEqual(publicKeyFromServer))
                            {
                                // verify the signature over the node list

                                var readResult = data.UnwrapAndVerifySignedData(nodeIdentityRsaOfCurrentIntermediateCert);
                                var contents = readResult.Item2;

                                // Both the verification flag and non-null contents are required
                                // before anything is cached.
                                if (readResult.Item1 && contents != null)
                                {
                                    lock (_lock)
                                    {
                                        // add all keys we receive to known items, regardless of whether we actually asked for them
                                        foreach (var node in contents.Nodes)
                                        {
                                            // Expired entries are neither cached nor returned,
                                            // even when they are the requested node.
                                            if (node.NotAfter <= System.DateTime.UtcNow)
                                            {
                                                continue;
                                            }
                                            // A new RSA object is built for each listed node, and
                                            // any existing cache entry for that ID is overwritten.
                                            var nodePublicKey = EncryptionUtilities.CreateRsaProviderFromPublicKey(node.PublicKey);
                                            _knownItems[node.NodeID] = new KnownItem(node.NodeID, nodePublicKey, node.NotAfter);

                                            // see if this is the node public key we were looking for
                                            if (node.NodeID == nodeID)
                                            {
                                                found = nodePublicKey;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Null unless the requested node appeared unexpired in a verified list.
            return found;
        }

    }
}
