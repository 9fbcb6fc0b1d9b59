/*
 * Keeps a dictionary of pardons keyed by IP address and answers lookups from it. SetUniverse must
 * run before AddPardon, because AddPardon uses the stored universe for its repository and event
 * publisher. SetUniverse also subscribes to database change events. Each batch of events calls
 * ReloadPardons and then hands the changed addresses to PardonsUpdated.
 */
using System;
using System.Linq;
using System.Net;
using System.Collections.Generic;
using Obvilin.Client.LocalDatabase;
using Obvilin.ClientCommon;
using Obvilin.ClientCommon.WPF;

namespace Obvilin.Client
{
    public partial class PardonHandler : IPardonHandler
    {
        private Universe _universe;

        /// <summary>
        /// A later pardon for the same address replaces the earlier one, since AddPardon assigns by
        /// key.
        /// </summary>
        private Dictionary<IPAddress, BanPardon> _pardons = new Dictionary<IPAddress, BanPardon>();

        public void SetUniverse(Universe u, System.Threading.CancellationToken cancellationToken)
        {
            _universe = u;
            var subscription = _universe.ServiceEventsSubscriber.SubscribeToEvent(ServiceEventHandler, "DatabaseChangeTotal", "DatabaseChangePardon");
            // Cancelling the token disposes the subscription and clears the captured reference.
            cancellationToken.Register(() =>
            {
                if (subscription != null)
                {
                    subscription.Dispose();
                    subscription = null;
                }
            });

            ReloadPardons();
        }

        public Action<IPAddress[]> PardonsUpdated
        {
            get;
            set;
        }

        private void ServiceEventHandler(ServiceEvent[] serviceEvents)
        {
            ReloadPardons();
            var pardonsUpdated = PardonsUpdated;
            if (pardonsUpdated != null)
            {
                // Only DatabaseChangeServiceEventInfo<IPAddress> events add addresses; other
                // events in the batch still trigger the reload but add nothing to the array.
                pardonsUpdated(serviceEvents.OfType<DatabaseChangeServiceEventInfo<IPAddress>>().Select(a => a.Info).ToArray());
            }
        }

        public BanPardon GetPardonForIPAddress(IPAddress address)
        {
            if (address == null) throw new ArgumentNullException("address");

            BanPardon pardon = null;
            _pardons.TryGetValue(address, out pardon);
            return pardon;
        }

        /// <summary>
        /// Without a pardon the result is DateTime.MinValue, which is earlier than any real
        /// timestamp.
        /// </summary>
        public DateTime GetPardonResetDateForIPAddress(IPAddress address)
        {
            if (address == null) throw new ArgumentNullException("address");

            BanPardon pardon;
            if (_pardons.TryGetValue(address, out pardon))
            {
                return pardon.Timestamp;
            }
            else
                return DateTime.MinValue;
        }

        public BanPardon[] AllPardons
        {
            get { return _pardons.Values.ToArray(); }
        }

        public void AddPardon(BanPardon pardon, bool startedFromService = false)
        {
            if (pardon == null) throw new ArgumentNullException("pardon");

            // The map is updated before the database save, so if SaveChanges throws, the pardon
            // stays in memory while no row is written and no event follows.
            _pardons[pardon.IPAddress] = pardon;

            using (var universe = _universe.RepositoryFactory())
            {
                universe.Pardons.Add(new Pardon { PardonID = Guid.NewGuid(), IPAddress = pardon.IPAddress.ToString(), Timestamp = pardon.Timestamp });
                universe.SaveChanges();
            }

            var changeEvent = new DatabaseChangeServiceEventInfo<IPAddress>("DatabaseChangePardon", pardon.IPAddress);
            // startedFromService only goes to the publisher; the local broadcast below is sent
            // whatever its value.
            _universe.ServiceEventsPublisher.SendEvent(changeEvent, startedFromService);
            _universe.RecordPardon(pardon);

            Wpf.UILocalServiceEventCenter.BroadcastLocalServiceEvent(changeEvent, null);
        }
    }
}
