/*
 * For each section type the provider exposes, turns that type's stream of section values into two
 * current-value holders. The stubbed holder feeds the account, and the full holder feeds each
 * relay node that subscribes to the type. Node subscriptions are tracked per node and per
 * node-and-type pair, so they can be dropped one at a time, all at once for a node, or for every
 * node no longer connected. Every send passes through a flag that starts disabled, so
 * EnableUpdates must be called before anything goes out.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Disposables;
using System.Reactive.Concurrency;

using Obvilin.ClientCommon;

using Obvilin.RemoteStatus.Common.Communication;

using System.Collections.Immutable;

namespace Obvilin.Client {
    class RemoteStatusRelaySectionSubscriptionManager {
        readonly RemoteStatusSectionedValueProvider _remoteStatusSectionedValueProvider;
        readonly RelayLink _relayLink;

        /// <summary>
        /// Per section type, the latest value for the account: the stub when the section should be
        /// stubbed, otherwise the whole section.
        /// </summary>
        readonly Dictionary<Type, ICurrentValue<RemoteStatusRelaySectionUpdate>>
            _stubbedUpdates = new Dictionary<Type, ICurrentValue<RemoteStatusRelaySectionUpdate>>();

        /// <summary>
        /// Per section type, the latest whole section for node subscribers, flagged as suppressed
        /// when the account path already carries it unstubbed.
        /// </summary>
        readonly Dictionary<Type, ICurrentValue<UpdateWithIsSuppressed>>
            _fullUpdates = new Dictionary<Type, ICurrentValue<UpdateWithIsSuppressed>>();

        /// <summary>
        /// Lets Unsubscribe find one node's subscription to one type; the same subscription is also
        /// held in that node's composite in _subscriptions.
        /// </summary>
        readonly Dictionary<Tuple<Guid, Type>, IDisposable>
            _directSubscriptions = new Dictionary<Tuple<Guid, Type>, IDisposable>();

        readonly Dictionary<Guid, CompositeDisposable>
            _subscriptions = new Dictionary<Guid, CompositeDisposable>();

        /// <summary>
        /// Starts true, so nothing is sent until EnableUpdates; the handlers return early while it
        /// is set, so updates arriving then are dropped rather than queued.
        /// </summary>
        bool _updatesDisabled = true;

        public RemoteStatusRelaySectionSubscriptionManager(
            RemoteStatusSectionedValueProvider remoteStatusSectionedValueProvider, RelayLink relayLink) {

            _remoteStatusSectionedValueProvider = remoteStatusSectionedValueProvider;
            _relayLink = relayLink;

            foreach (var type in _remoteStatusSectionedValueProvider.SectionTypes)
                HandleDeltaSubscriptions(type);
        }

        /// <summary>
        /// The dictionary indexer throws KeyNotFoundException if type was not among the provider's
        /// section types, since _fullUpdates is filled only during construction.
        /// </summary>
        public void Subscribe(Type type, IRelayLinkNode relayLinkNode) {
            var updatesSource = _fullUpdates[type];
            var subscription = updatesSource.Subscribe(updateWithSuppressed => {
                if (_updatesDisabled)
                    return;

                RemoteStatusRelaySectionUpdate deltaValue = updateWithSuppressed.Update;
                bool isSuppressed = updateWithSuppressed.IsSuppressed;

                if (isSuppressed) return;
                _relayLink.SendSectionStatusUpdate(relayLinkNode, deltaValue);
            });

            // Reuses the node's existing composite so UnsubscribeAll can dispose the node's
            // subscriptions to every type at once.
            _subscriptions.AddOrUpdate(relayLinkNode.NodeID,
                _ => new CompositeDisposable(subscription),
                (_, cd) => {
                    cd.Add(subscription);
                    return cd;
                });

            // A repeated Subscribe for the same node and type overwrites this entry, while the
            // earlier subscription stays in the node's composite.
            _directSubscriptions[Tuple.Create(relayLinkNode.NodeID, type)] = subscription;
        }

        public void Unsubscribe(Type type, IRelayLinkNode relayLinkNode) {
            var subscription = _directSubscriptions.GetOrDefault(
                Tuple.Create(relayLinkNode.NodeID, type));

            // Note: It can very well be null, if we are racing with ccamanager
            if (subscription != null)
                subscription.Dispose();
        }

        public void UnsubscribeAll(IRelayLinkNode relayLinkNode) {
            UnsubscribeAll(relayLinkNode.NodeID);
        }

        public void UnsubscribeAll(Guid nodeID) {
            var cd = _subscriptions.GetOrDefault(nodeID);
            // Clear disposes the held subscriptions but leaves the composite usable, so later
            // Subscribe calls for this node still add to it.
            if (cd != null)
                cd.Clear();
        }

        void HandleDeltaSubscriptions(Type type) {
            var remoteStatusSectionDeltaValue = _remoteStatusSectionedValueProvider
                .SectionDeltaValues(type);

            // Initial values carry nothing sendable: null for the account, and a suppressed null
            // for nodes.
            var stubbedMutableCurrentValue = new MutableCurrentValue<RemoteStatusRelaySectionUpdate>(null);
            var fullMutableCurrentValue = new MutableCurrentValue<UpdateWithIsSuppressed>(
                new UpdateWithIsSuppressed(null, true));

            // Example: a section that should be stubbed sends its stub to the account and the
            // whole section to nodes; any other section goes whole to the account and is marked
            // suppressed for nodes, so they receive nothing.
            remoteStatusSectionDeltaValue
                .Where(v => v != null)
                .Subscribe(value => {
                    var spu = new RemoteStatusRelaySectionUpdate() {
                        Section = value
                    };

                    RemoteStatusRelaySectionWrapper stubbedValue;

                    if (value.ShouldBeStubbed()) {
                        stubbedValue = value.Stub();

                        stubbedMutableCurrentValue.Value = new RemoteStatusRelaySectionUpdate() {
                            Section = stubbedValue
                        };

                        fullMutableCurrentValue.Value = new UpdateWithIsSuppressed(
                            spu, false);
                    } else {
                        stubbedMutableCurrentValue.Value = spu;
                        fullMutableCurrentValue.Value = new UpdateWithIsSuppressed(
                            spu, true);
                    }
                });

            _stubbedUpdates[type] = stubbedMutableCurrentValue;
            _fullUpdates[type] = fullMutableCurrentValue;

            // Registered in the constructor while _updatesDisabled is still true, so any value
            // emitted during setup is not sent.
            stubbedMutableCurrentValue.Subscribe(update => {
                if (_updatesDisabled)
                    return;

                _relayLink.SendSectionStatusUpdateToAccount(update);
            });
        }

        public void DisableUpdatesUntilEnabled() {
            _updatesDisabled = true;
        }

        public void EnableUpdates() {
            _updatesDisabled = false;
        }

        /// <summary>
        /// Pairs an update with the flag that tells node subscriptions to skip it.
        /// </summary>
        public struct UpdateWithIsSuppressed {
            RemoteStatusRelaySectionUpdate _update;
            bool _isSuppressed;

            public UpdateWithIsSuppressed(
                RemoteStatusRelaySectionUpdate update, bool isSuppressed) {

                _update = update;
                _isSuppressed = isSuppressed;
            }

            public RemoteStatusRelaySectionUpdate Update { get { return _update; } }

            public bool IsSuppressed { get { return _isSuppressed; } }
        }

        public void UnsubscribeNodesNotConnected(ImmutableHashSet<Guid> connectedNodeIDs) {
            // Iterates a copy of the keys, so the dictionary may change during the loop without
            // breaking enumeration.
            foreach (var nodeID in _subscriptions.Keys.ToArray())
                if (!connectedNodeIDs.Contains(nodeID))
                    UnsubscribeAll(nodeID);
        }
    }
}
