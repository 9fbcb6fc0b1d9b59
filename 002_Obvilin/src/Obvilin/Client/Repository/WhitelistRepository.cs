/*
 * Stores whitelisted single IP addresses and IP ranges in the local database and keeps an
 * in-memory bag of them for fast lookups. Each admin call that changes data opens its own context
 * from the factory, saves, disposes it and then calls Reload. Reload publishes a change event
 * through the universe, rebuilds the bags from the database and raises WhitelistChanged. Change
 * events that arrive from elsewhere call Reload with publishing suppressed, so a received event is
 * not sent again. Every check reads the bag that also contains the machine's own local IPs.
 */
using Obvilin.ClientCommon;
using Obvilin.ClientCommon.Core;
using Obvilin.ClientCommon.WPF;
using Obvilin.ClientCommon.WPF.RadarModels;
using Obvilin.Client.LocalDatabase;
using Obvilin.Client.Wpf;
using Obvilin.ProviderInterface;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;

namespace Obvilin.Client.Repository
{
    public class WhitelistRepository : IWhitelistRepository
    {
        /// <summary>
        /// Called once per operation, and every context it returns is disposed by a using block, so
        /// no context outlives a call.
        /// </summary>
        private readonly RepositoryFactory _repositoryFactory;
        /// <summary>
        /// Holds all in-memory whitelist state; its constructor loads the whitelist at once, so
        /// Whitelist is usable before SetUniverse.
        /// </summary>
        private readonly DatabaseBackedWhitelist _databaseBackedWhitelist;


        public WhitelistRepository(RepositoryFactory repositoryFactory)
        {
            if (repositoryFactory == null) throw new ArgumentNullException(StringResolver.GetString(2036208881));

            _repositoryFactory = repositoryFactory;
            _databaseBackedWhitelist = new DatabaseBackedWhitelist(repositoryFactory);
        }


        /// <summary>
        /// Until this runs, Reload does not publish change events and events from the universe's
        /// subscriber are not received.
        /// </summary>
        internal void SetUniverse(Universe universe)
        {
            _databaseBackedWhitelist.SetUniverse(universe);
        }


        public IWhitelist Whitelist
        {
            get { return _databaseBackedWhitelist; }
        }

        /// <summary>
        /// A range covering one address goes into WhitelistIPAddresses with only its first address;
        /// any other range is stored as start and end strings. Nothing here checks for an existing
        /// identical entry.
        /// </summary>
        public void AddIPRange(IPRange range, string description)
        {
            if (range == null) throw new ArgumentNullException(StringResolver.GetString(2036208890));

            using (var db = _repositoryFactory())
            {
                if (range.CoversSingleAddress)
                {
                    var obj = new WhitelistIPAddress { WhitelistIPAddressID = Guid.NewGuid(), IPAddress = range.FirstAddress.ToString(), Description = description};
                    db.WhitelistIPAddresses.Add(obj);
                    db.SaveChanges();
                }
                else
                {
                    var rangeObj = new WhitelistIPAddressRange { WhitelistIPAddressRangeID = Guid.NewGuid(), StartIPAddress = range.FirstAddress.ToString(), EndIPAddress = range.LastAddress.ToString(), Description = description };
                    db.WhitelistIPAddressRanges.Add(rangeObj);
                    db.SaveChanges();
                }
            }

            // Runs after the context is disposed, so the reload reads the saved row. Passing false
            // also notifies other listeners through the universe.
            _databaseBackedWhitelist.Reload(false);
        }

        public bool IsExactlyWhitelisted(IPRange range)
        {
            using (var db = _repositoryFactory())
            {
                if (range.CoversSingleAddress)
                {
                    var address = range.FirstAddress.ToString();
                    // This works only because AddIPRange stores addresses with the same ToString
                    // format used here.
                    return db.WhitelistIPAddresses.Any(x => x.IPAddress == address);
                }
                else
                {
                    var startAddress = range.FirstAddress.ToString();
                    var endAddress = range.LastAddress.ToString();
                    return db.WhitelistIPAddressRanges.Any(x => x.StartIPAddress == startAddress && x.EndIPAddress == endAddress);
                }
            }
        }

        //admin functions

        public RWhitelistEntryModel[] GetAllWhitelistRanges()
        {
            // Both tables are copied into arrays inside the using block, so the models below are
            // built after the context is disposed.
            WhitelistIPAddressRange[] ranges;
            WhitelistIPAddress[] addresses;
            using (var db = _repositoryFactory())
            {
                ranges = db.WhitelistIPAddressRanges.ToArray();
                addresses = db.WhitelistIPAddresses.ToArray();
            }

            var list = new List<RWhitelistEntryModel>();

            foreach (var range in ranges)
            {
                IPRange res;
                // The stored start and end are joined with "-" and parsed again. A row that fails
                // to parse is left out of the admin list but stays in the database.
                var x = IPRange.TryParse(range.StartIPAddress + "-" + range.EndIPAddress, out res);
                if (x == IPRangeParseAttempt.Failed) continue;
                
                // The row id is carried so the entry can later be passed to the remove or rename
                // methods. Ranges are listed before single addresses.
                list.Add(new RWhitelistEntryModel(res, range.Description, false, range.WhitelistIPAddressRangeID));
            }

            foreach (var addr in addresses)
            {
                IPRange res;
                var x = IPRange.TryParse(addr.IPAddress, out res);
                if (x == IPRangeParseAttempt.Failed) continue;
                
                list.Add(new RWhitelistEntryModel(res, addr.Description, false, addr.WhitelistIPAddressID));
            }

            return list.ToArray();
        }

        /// <summary>
        /// An unknown id is a no-op: nothing is saved and no reload or event happens.
        /// </summary>
        public void RemoveWhitelistAddressRange(Guid id)
        {
            bool changed = false;
            using (var db = _repositoryFactory())
            {
                var range = db.WhitelistIPAddressRanges.FirstOrDefault(x => x.WhitelistIPAddressRangeID == id);
                if (range != null)
                {
                    db.WhitelistIPAddressRanges.Remove(range);
                    db.SaveChanges();
                    changed = true;
                }
            }

            if (changed)
                _databaseBackedWhitelist.Reload(false);
        }

        public void RemoveWhitelistAddress(Guid id)
        {
            bool changed = false;
            using (var db = _repositoryFactory())
            {
                var range = db.WhitelistIPAddresses.FirstOrDefault(x => x.WhitelistIPAddressID == id);
                if (range != null)
                {
                    db.WhitelistIPAddresses.Remove(range);
                    db.SaveChanges();
                    changed = true;
                }
            }

            if (changed)
                _databaseBackedWhitelist.Reload(false);
        }

        /// <summary>
        /// Item2 selects the table: true means single address and false means range. All deletions
        /// are saved with one SaveChanges and followed by one reload, so removing N entries sends
        /// one change event. Ids that are not found are skipped.
        /// </summary>
        public void RemoveManyWhitelistEntries(Tuple<Guid, bool>[] idAndIsSingle)
        {
            bool changed = false;
            using (var db = _repositoryFactory())
            {
                foreach (var a in idAndIsSingle)
                {
                    var id = a.Item1;
                    var isSingle = a.Item2;
                    if (isSingle)
                    {
                        var obj = db.WhitelistIPAddresses.FirstOrDefault(x => x.WhitelistIPAddressID == id);
                        if (obj != null)
                        {
                            db.WhitelistIPAddresses.Remove(obj);
                            changed = true;
                        }
                    }
                    else
                    {
                        var obj = db.WhitelistIPAddressRanges.FirstOrDefault(x => x.WhitelistIPAddressRangeID == id);
                        if (obj != null)
                        {
                            db.WhitelistIPAddressRanges.Remove(obj);
                            changed = true;
                        }
                    }
                }

                if (changed)
                {
                    db.SaveChanges();
                }
            }

            if (changed)
                _databaseBackedWhitelist.Reload(false);
        }

        /// <summary>
        /// The range is used only to choose the table through CoversSingleAddress; its addresses
        /// are not compared with the stored row. No Reload happens, because descriptions are not
        /// part of the bag.
        /// </summary>
        public void RenameWhitelistEntry(Guid id, IPRange range, string newDescription)
        {
            using (var db = _repositoryFactory())
            {
                if (range.CoversSingleAddress)
                {
                    var obj = db.WhitelistIPAddresses.FirstOrDefault(x => x.WhitelistIPAddressID == id);
                    if (obj != null)
                    {
                        obj.Description = newDescription;
                        db.SaveChanges();

                        db.Entry(obj).Reload();
                    }
                }
                else
                {
                    var obj = db.WhitelistIPAddressRanges.FirstOrDefault(x => x.WhitelistIPAddressRangeID == id);
                    if (obj != null)
                    {
                        obj.Description = newDescription;
                        db.SaveChanges();

                        db.Entry(obj).Reload();
                    }
                }
            }
        }

        /// <summary>
        /// Internal helper class that keeps track of all whitelisted ip adresses and loads them from the database.
        /// It also registers for database change events so the list is reloaded when it changes elsewhere.
        /// </summary>
        private class DatabaseBackedWhitelist : IWhitelist, ILocalServiceEventListener
        {
            private readonly RepositoryFactory _repositoryFactory;
            private Universe _universe;

            /// <summary>
            /// Holds only the database entries.
            /// </summary>
            private readonly MutableCurrentValue<IReadOnlyIPBag> _currentBag;
            /// <summary>
            /// Holds the database entries plus local IPs; every check and WhitelistBag read this
            /// one.
            /// </summary>
            private readonly MutableCurrentValue<IReadOnlyIPBag> _currentBagIncludingLocalIPs;


            public DatabaseBackedWhitelist(RepositoryFactory repositoryFactory)
            {
                if (repositoryFactory == null) throw new ArgumentNullException(StringResolver.GetString(2036208876));

                _repositoryFactory = repositoryFactory;
                
                // Registers with the local event center so that WantsEvent and LocalEventReceived
                // get called for events raised in this process.
                UILocalServiceEventCenter.AddLocalServiceEventListener(this);

                _currentBag = new MutableCurrentValue<IReadOnlyIPBag>(new IPBag());
                // Starts out holding only the local IPs; LoadWhitelist right below replaces both
                // bags with database-derived ones.
                _currentBagIncludingLocalIPs = new MutableCurrentValue<IReadOnlyIPBag>(new IPBag(LocalIPs.GetLocalIPs()));
                LoadWhitelist();
            }


            /// <summary>
            /// The order is publish, then rebuild the bags, then notify subscribers, so
            /// WhitelistChanged handlers already see the new bag.
            /// </summary>
            internal void Reload(bool suppressPublish = false)
            {
                if (!suppressPublish && _universe != null)
                {
                    _universe.ServiceEventsPublisher.SendEvent(new DatabaseChangeServiceEvent(WhitelistConstants.WhitelistDatabaseChangeServiceEventType), false);
                }
                LoadWhitelist();
                // Copying the delegate into a local means an unsubscribe between the null check
                // and the call cannot cause a null invocation.
                EventHandler handler = WhitelistChanged;
                if (handler != null) handler(this, EventArgs.Empty);
            }


            /// <summary>
            /// The events in the batch are not inspected; any batch causes a single reload.
            /// Suppressing publish keeps the received event from being broadcast back, which would
            /// otherwise repeat without end.
            /// </summary>
            void ServiceEventHandler(ServiceEvent[] serviceEvents)
            {
                bool suppressPublish = true;
                Reload(suppressPublish);
            }


            /// <summary>
            /// Rows that cannot be parsed are skipped rather than failing the load. Single rows use
            /// TryParse, while range rows use TryParseRange, which returns null on failure.
            /// </summary>
            private void LoadWhitelist()
            {
                using (var db = _repositoryFactory())
                {

                    var bag = new IPBag();

                    foreach (var obj in db.WhitelistIPAddresses)
                    {
                        IPRange res;
                        if (IPRange.TryParse(obj.IPAddress, out res) != IPRangeParseAttempt.Failed)
                        {
                            bag.Add(res);
                        }
                    }

                    foreach (var obj in db.WhitelistIPAddressRanges)
                    {
                        var res = IPRange.TryParseRange(obj.StartIPAddress, obj.EndIPAddress);
                        if (res != null)
                        {
                            bag.Add(res);
                        }
                    }

                    // New bag objects replace the old values instead of mutating them, so a caller
                    // still holding the previous Value keeps an unchanged bag.
                    _currentBag.Value = bag;
                    _currentBagIncludingLocalIPs.Value = CalculateBagAlsoIncludingOwnIPFromLocalInterfaces(bag);
                }
            }


            private IReadOnlyIPBag CalculateBagAlsoIncludingOwnIPFromLocalInterfaces(IReadOnlyIPBag bag)
            {
                if (bag == null || bag.IsEmpty)
                {
                    return new IPBag(LocalIPs.GetLocalIPs());
                }

                var ips = new IPBag(bag.ToIPRanges());
                foreach (var i in LocalIPs.GetLocalIPs())
                {
                    ips.Add(i);
                }
                return ips;
            }


            public CurrentValue<IReadOnlyIPBag> WhitelistBag
            {
                get { return _currentBagIncludingLocalIPs.CurrentValue; }
            }


            /// <summary>
            /// Because the bag includes local interfaces, the machine's own addresses always come
            /// back Whitelisted; any address not in the bag is CanBeBanned.
            /// </summary>
            public WhitelistVerdict CheckIPAddress(IPAddress address)
            {
                var bag = _currentBagIncludingLocalIPs.Value;
                return bag.Contains(address) ? WhitelistVerdict.Whitelisted : WhitelistVerdict.CanBeBanned;
            }


            /// <summary>
            /// Mutates the argument in place, removing the overlap with each whitelisted range,
            /// local IPs included, one range at a time.
            /// </summary>
            public void RemoveWhitelistFromIPBag(IPBag bagToFilter)
            {
                var bag = _currentBagIncludingLocalIPs.Value;
                foreach (var range in bag.ToIPRanges())
                {
                    bagToFilter.RemoveOverlap(range);
                }
            }


            /// <summary>
            /// Returns the parts of the given range that the whitelist, including local IPs, does
            /// not cover; the splitting is done by RangesWithoutIPRanges.
            /// </summary>
            public IPRange[] RangesRemovingWhitelistFromRange(IPRange range)
            {
                var bag = _currentBagIncludingLocalIPs.Value;
                return range.RangesWithoutIPRanges(bag.ToIPRanges());
            }


            public event EventHandler WhitelistChanged;


            /// <summary>
            /// Stores the universe so Reload can publish, and subscribes ServiceEventHandler to
            /// whitelist change events of the same type Reload sends.
            /// </summary>
            public void SetUniverse(Universe universe)
            {
                _universe = universe;
                IServiceEventsSubscriber subscriber = universe.ServiceEventsSubscriber;
                subscriber.SubscribeToEvent(ServiceEventHandler, WhitelistConstants.WhitelistDatabaseChangeServiceEventType, new[] { StringResolver.GetString(2036259095) });
            }

            /// <summary>
            /// Filters events from the local event center down to the whitelist change type.
            /// </summary>
            public bool WantsEvent(ServiceEvent serviceEvent)
            {
                return serviceEvent.ServiceEventType == WhitelistConstants.WhitelistDatabaseChangeServiceEventType;
            }

            /// <summary>
            /// The type is checked again before reloading, and publishing is suppressed so the
            /// local event is not re-sent through the universe.
            /// </summary>
            public void LocalEventReceived(ServiceEvent serviceEvent)
            {
                if (serviceEvent.ServiceEventType == WhitelistConstants.WhitelistDatabaseChangeServiceEventType)
                {
                    bool suppressPublish = true;
                    Reload(suppressPublish);
                }
            }
        }
    }
}
