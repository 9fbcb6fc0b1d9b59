/*
 * Builds the info rows and actions shown for an IP range in the client UI, and keeps
 * blocked-status trackers current. InfoRowsForIPRange calls GetCommandsForIPRange, which gets the
 * range's list status from GetListStatus and, only when the range is not listed, a ban instruction
 * from IsCurrentlyBlocked. MakeHandlerCommands turns the permitted actions into delegates that
 * write to the repositories and then publish a service event. Trackers from
 * GetIsBlockedOrBannedTracker are kept in _trackers and re-queried whenever the universe's
 * firewall ban instructions change. Clipboard copies are posted to the dispatcher rather than run
 * inline.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Net;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using Obvilin.Client.Repository;
using Obvilin.ClientCommon;
using Obvilin.ClientCommon.Core;
using Obvilin.ClientCommon.WPF;
using Obvilin.Client;
using Obvilin.ClientCommon.WPF.RadarModels;
using Obvilin.ProviderInterface;

namespace Obvilin.Client.Core
{
    /// <summary>
    /// Serves as both the link handler and its own info contract; IPInfoContract returns this
    /// instance.
    /// </summary>
    class UniverseIPLinkHandler : IIPLinkHandler, IIPInfoContract
    {
        /// <summary>
        /// Supplies the repository factory, the service events publisher, the pardon handler and
        /// the firewall instructions that every operation here goes through.
        /// </summary>
        private readonly Universe _universe;

        public IPLinkInfoRow[] InfoRowsForIPRange(IPRange range, IPLinkContext context)
        {
            var rows = new List<IPLinkInfoRow>();

            var str = range.ToString();

            // Item3 can be non-null only for a NotListed range, because GetCommandsForIPRange
            // looks up the ban instruction in that case alone.
            var tuple = GetCommandsForIPRange(range, context);
            var handlerCommands = tuple.Item1;
            var isCurrentlyBlockedInstruction = tuple.Item3;
            // The row needs a reportable instruction that did not come from a blacklist, so a
            // listed range never shows it.
            var alreadyCurrentlyBlocked = isCurrentlyBlockedInstruction != null && isCurrentlyBlockedInstruction.Reportable && !isCurrentlyBlockedInstruction.FromBlacklist;
            if (alreadyCurrentlyBlocked)
            {
                rows.Add(new IPLinkInfoRowInfo("Currently blocked until " + isCurrentlyBlockedInstruction.EndDateUTC.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss")));
            }

            switch (tuple.Item2)
            {
                case WhitelistedBlacklistedStatus.NotListed:
                    break;
                case WhitelistedBlacklistedStatus.LocallyWhitelisted:
                    rows.Add(new IPLinkInfoRowInfo("Locally whitelisted"));
                    break;
                case WhitelistedBlacklistedStatus.LocallyBlacklisted:
                    rows.Add(new IPLinkInfoRowInfo("Locally blacklisted"));
                    break;
                case WhitelistedBlacklistedStatus.GloballyBlacklisted:
                    rows.Add(new IPLinkInfoRowInfo("Globally blacklisted"));
                    break;
                case WhitelistedBlacklistedStatus.OtherBlacklist:
                    rows.Add(new IPLinkInfoRowInfo("Blacklisted"));
                    break;
                default:
                    // Any status outside the five known values fails loudly instead of showing
                    // nothing.
                    throw new ArgumentOutOfRangeException();
            }

            // Both checks must hold; a service in the Started state that has not fully started
            // still counts as not running.
            var isServiceStarted = CurrentService.CurrentServiceState == CurrentServiceState.Started &&
                                   CurrentService.HasStartedFully;

            var covers1 = range.CoversSingleAddress;

            if (covers1)
            {
                var rangeSingle = range.FirstAddress;

                // A hostname lookup is offered only for a single address that is in the internal
                // set or lies inside a local interface's subnet.
                if (SpecialIPAddresses.InternalIPBag.Contains(rangeSingle) ||
                     LocalIPs.GetRangesOfLocalInterfacesSubnet().Any(rx => rx.ContainsOverlap(range)))
                {
                    // DNS runs on a task so the row can show its placeholder at once; a
                    // SocketException becomes "Unknown hostname", while other exceptions stay in
                    // the task.
                    rows.Add(new IPLinkInfoRowAsyncInfo("Resolving hostname...",
                        Task.Factory.StartNew(() =>
                        {
                            try
                            {
                                var hostEntry = Dns.GetHostEntry(range.FirstAddress);
                                return hostEntry.HostName;
                            }
                            catch (System.Net.Sockets.SocketException)
                            {
                                return "Unknown hostname";
                            }
                        })));
                }
            }

            // The label reads "Copy address" for a single address and "Copy range" otherwise.
            rows.Add(new IPLinkInfoRowCommand("Copy " + (covers1 ? "address" : "range"), () => CopySingleRange(range)));

            if (!covers1)
            {
                // The CIDR copy is offered only for a multi-address range.
                rows.Add(new IPLinkInfoRowCommand("Copy range as CIDR masks", () => CopyRangeAsCIDRMasks(range)));
            }

            if (handlerCommands == null)
            {
                rows.Add(new IPLinkInfoRowSeparator());
                rows.Add(new IPLinkInfoRowInfo("No actions available"));
            }
            else
            {
                var actions = new List<IPLinkInfoRow>();

                // Each action is added only when its delegate is non-null, and each receives
                // !isServiceStarted as its last argument. Descriptions are stamped with local
                // time, as "Blacklisted " followed by yyyy-MM-dd HH:mm:ss.
                if (handlerCommands.AddToBlacklist != null)
                    actions.Add(new IPLinkInfoRowCommand("Add " + str + " to local blacklist", () => handlerCommands.AddToBlacklist("Blacklisted " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")), !isServiceStarted));
                if (handlerCommands.RemoveFromBlacklist != null)
                    actions.Add(new IPLinkInfoRowCommand("Remove " + str + " from local blacklist", () => handlerCommands.RemoveFromBlacklist(), !isServiceStarted));
                if (handlerCommands.AddToWhitelist != null)
                    actions.Add(new IPLinkInfoRowCommand("Add " + str + " to local whitelist", () => handlerCommands.AddToWhitelist("Whitelisted " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")), !isServiceStarted));
                if (handlerCommands.ForgiveBlock != null)
                    actions.Add(new IPLinkInfoRowCommand("Forgive block", () => handlerCommands.ForgiveBlock(), !isServiceStarted));

                // When the service is not running, a note row precedes the actions. If there are
                // no actions, no separator is added at all.
                if (!isServiceStarted && actions.Any())
                {
                    rows.Add(new IPLinkInfoRowSeparator());
                    rows.Add(new IPLinkInfoRowInfo("No actions available unless Obvilin is running"));
                    rows.AddRange(actions);
                }
                if (isServiceStarted && actions.Any())
                {
                    rows.AddRange(actions);
                }
            }

            return rows.ToArray();
        }

        private void CopyText(string str)
        {
            // Dispatcher.CurrentDispatcher is the calling thread's dispatcher, and BeginInvoke
            // returns before the clipboard is written. Any exception from SetText is swallowed, so
            // a failed copy is silent.
            Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
            {
                try
                {
                    // This command causes a COMException about OLE errors every once in a while. But will not throw.
                    Clipboard.SetText(str);
                }
                catch { }
            }));
        }

        private void CopyRangeAsCIDRMasks(IPRange range)
        {
            // Writes one CIDR mask per line, joined with Environment.NewLine.
            CopyText(string.Join(Environment.NewLine, range.GetCIDRMasks().Select(m => m.ToString())));
        }

        private void CopySingleRange(IPRange range)
        {
            var str = range.ToString();

            CopyText(str);
        }

        /// <summary>
        /// Each tracker is added here on creation and removed through its callback. The list has no
        /// locking.
        /// </summary>
        private readonly List<IPStatusTracker> _trackers = new List<IPStatusTracker>();

        public UniverseIPLinkHandler(Universe universe)
        {
            _universe = universe;

            // The subscription starts in the constructor, so trackers follow ban changes for as
            // long as this handler is subscribed.
            _universe.FirewallInstructions.BanInstructionsChanged += FirewallInstructionsOnBanInstructionsChanged;
        }

        private void FirewallInstructionsOnBanInstructionsChanged(Obvilin.Client.BanInstruction[] instructions)
        {
            // The instructions argument is ignored, and each tracker re-queries the repository.
            // Looping over a copy keeps the enumeration valid if a tracker is removed during the
            // update.
            foreach (var t in _trackers.ToArray())
            {
                UpdateTracker(t);
            }
        }

        public enum WhitelistedBlacklistedStatus
        {
            NotListed,
            LocallyWhitelisted,
            LocallyBlacklisted,
            GloballyBlacklisted,
            OtherBlacklist
        }

        /// <summary>
        /// Checks run in a fixed order: whitelist, then local blacklist, then global blacklist. The
        /// first repository that reports the range decides, so a range on both the whitelist and
        /// the local blacklist reports LocallyWhitelisted. This method never returns
        /// OtherBlacklist.
        /// </summary>
        public WhitelistedBlacklistedStatus GetListStatus(Obvilin.ProviderInterface.IPRange range)
        {
            var repositoryFactory = _universe.RepositoryFactory;
            var whitelistRepository = new WhitelistRepository(repositoryFactory);
            if (whitelistRepository.IsExactlyWhitelisted(range))
                return WhitelistedBlacklistedStatus.LocallyWhitelisted;
            var localBlacklistRepository = new LocalBlacklistRepository(repositoryFactory);
            if (localBlacklistRepository.IsExactlyBlacklisted(range))
                return WhitelistedBlacklistedStatus.LocallyBlacklisted;
            var globalBlacklistRepository = new GlobalBlacklistRepository(repositoryFactory);
            if (globalBlacklistRepository.IsExactlyBlacklisted(range))
                return WhitelistedBlacklistedStatus.GloballyBlacklisted;
            return WhitelistedBlacklistedStatus.NotListed;
        }

        /// <summary>
        /// Returns the radar model of the matching ban instruction, or null when the repository
        /// finds none.
        /// </summary>
        public RBanInstruction IsCurrentlyBlocked(IPRange range)
        {
            var repositoryFactory = _universe.RepositoryFactory;
            var firewallBanInstructionRepository = new FirewallBanInstructionRepository(repositoryFactory);
            var banInstruction = firewallBanInstructionRepository.IsExactlyCurrentlyBlocked(range);
            return banInstruction == null ? null : banInstruction.ToRadarModel();
        }



        /// <summary>
        /// Persists first and then publishes the change, tagged "LocalBlacklist", with true as the
        /// second argument of SendEvent.
        /// </summary>
        public void AddToBlacklist(IPRange range, string description)
        {
            var repositoryFactory = _universe.RepositoryFactory;
            var localBlacklistRepository = new LocalBlacklistRepository(repositoryFactory);
            localBlacklistRepository.AddBlacklistEntry(range, description);

            _universe.ServiceEventsPublisher.SendEvent(new BlacklistRecommendationsChangedServiceEvent("LocalBlacklist"), true);
        }

        /// <summary>
        /// Unlike the blacklist methods, a whitelist change is announced as a
        /// DatabaseChangeServiceEvent.
        /// </summary>
        public void AddToWhitelist(IPRange range, string description)
        {
            var repositoryFactory = _universe.RepositoryFactory;
            var whitelistRepository = new WhitelistRepository(repositoryFactory);
            whitelistRepository.AddIPRange(range, description);

            _universe.ServiceEventsPublisher.SendEvent(new DatabaseChangeServiceEvent("DatabaseChangeWhitelist"), true);
        }

        /// <summary>
        /// Removal publishes the same "LocalBlacklist" event as AddToBlacklist.
        /// </summary>
        public void RemoveFromBlacklist(IPRange range)
        {
            var repositoryFactory = _universe.RepositoryFactory;
            var localBlacklistRepository = new LocalBlacklistRepository(repositoryFactory);
            localBlacklistRepository.RemoveBlacklistEntryRange(range);

            _universe.ServiceEventsPublisher.SendEvent(new BlacklistRecommendationsChangedServiceEvent("LocalBlacklist"), true);
        }

        /// <summary>
        /// Every include flag defaults to true, and callers switch off individual actions. If the
        /// range is a single address equal to one of this machine's IPs, all four delegates are
        /// null. Forgive additionally needs a single-address range, because it pardons
        /// FirstAddress.
        /// </summary>
        private IPLinkHandlerCommands MakeHandlerCommands(
            IPRange range,
            bool includeAddToBlacklist = true,
            bool includeRemoveFromBlacklist = true,
            bool includeAddToWhitelist = true,
            bool includeForgiveBlock = true)
        {
            var isPlausibleForBlackWhiteList = true;

            if (range.CoversSingleAddress)
            {
                var singleAddresses = LocalIPs.GetLocalIPs();
                var singleAddress = range.FirstAddress;
                isPlausibleForBlackWhiteList = singleAddresses.All(ip => !ip.Equals(singleAddress));
            }

            Action<string> addToBlacklist = includeAddToBlacklist && isPlausibleForBlackWhiteList ? description => AddToBlacklist(range, description) : (Action<string>)null;
            Action removeFromBlacklist = includeRemoveFromBlacklist && isPlausibleForBlackWhiteList ? () => RemoveFromBlacklist(range) : (Action)null;
            Action<string> addToWhitelist = includeAddToWhitelist && isPlausibleForBlackWhiteList ? description => AddToWhitelist(range, description) : (Action<string>)null;
            Action forgiveBlock = includeForgiveBlock && isPlausibleForBlackWhiteList && range.CoversSingleAddress ? () => ForgiveBlock(range.FirstAddress) : (Action)null;

            return new IPLinkHandlerCommands(addToBlacklist, removeFromBlacklist, addToWhitelist, forgiveBlock);
        }

        private void ForgiveBlock(IPAddress address)
        {
            // Records the pardon at the current UTC time, with false as the second argument.
            _universe.PardonHandler.AddPardon(new BanPardon(address, DateTime.UtcNow), false);
        }

        /// <summary>
        /// Returns the handler commands, the list status and the ban instruction together, so one
        /// call feeds both the rows and the commands.
        /// </summary>
        private Tuple<IPLinkHandlerCommands, WhitelistedBlacklistedStatus, RBanInstruction> GetCommandsForIPRange(IPRange range, IPLinkContext context)
        {
            var status = GetListStatus(range);
            var currentlyBlocked = false;
            RBanInstruction currentlyBlockedInstruction = null;

            if (status == WhitelistedBlacklistedStatus.NotListed)
            {
                currentlyBlockedInstruction = IsCurrentlyBlocked(range);
                currentlyBlocked = currentlyBlockedInstruction != null && currentlyBlockedInstruction.Reportable;
            }

            // currentlyBlocked can be true only for NotListed, so forgive is never offered for a
            // listed range. The resulting actions are: NotListed offers add-to-blacklist and
            // add-to-whitelist, plus forgive when blocked; LocallyWhitelisted offers only
            // add-to-blacklist; LocallyBlacklisted offers only remove-from-blacklist;
            // GloballyBlacklisted offers only add-to-whitelist; OtherBlacklist offers
            // add-to-blacklist and add-to-whitelist.
            switch (status)
            {
                case WhitelistedBlacklistedStatus.NotListed:
                {
                    bool includeRemoveBlacklist = false;
                    bool includeForgive = currentlyBlocked;
                    return Tuple.Create(MakeHandlerCommands(range, includeRemoveFromBlacklist: includeRemoveBlacklist, includeForgiveBlock: includeForgive), status, currentlyBlockedInstruction);
                }

                case WhitelistedBlacklistedStatus.LocallyWhitelisted:
                {
                    bool includeRemoveBlacklist = false;
                    bool includeForgive = false;
                    bool includeAddWhitelist = false;
                    return Tuple.Create(MakeHandlerCommands(range, includeRemoveFromBlacklist: includeRemoveBlacklist, includeAddToWhitelist: includeAddWhitelist, includeForgiveBlock: includeForgive), status, currentlyBlockedInstruction);
                }

                case WhitelistedBlacklistedStatus.LocallyBlacklisted:
                {
                    bool includeAddBlacklist = false;
                    bool includeAddWhitelist = false;
                    bool includeForgive = currentlyBlocked;
                    // The first unnamed argument binds positionally to includeAddToBlacklist.
                    return Tuple.Create(MakeHandlerCommands(range, includeAddBlacklist, includeAddToWhitelist: includeAddWhitelist, includeForgiveBlock: includeForgive), status, currentlyBlockedInstruction);
                }

                case WhitelistedBlacklistedStatus.GloballyBlacklisted:
                {
                    bool includeAddBlacklist = false;
                    bool includeRemoveFromBlacklist = false;
                    bool includeForgive = currentlyBlocked;
                    // Both unnamed arguments bind positionally, turning off add and remove.
                    return Tuple.Create(MakeHandlerCommands(range, includeAddBlacklist, includeRemoveFromBlacklist, includeForgiveBlock: includeForgive), status, currentlyBlockedInstruction);
                }
                case WhitelistedBlacklistedStatus.OtherBlacklist:
                {
                    bool includeAnyActions = true;
                    bool includeRemoveFromBlacklist = false;
                    bool includeForgive = currentlyBlocked;
                    // includeAnyActions binds to includeAddToBlacklist, so add-to-blacklist stays
                    // enabled here.
                    return Tuple.Create(MakeHandlerCommands(range, includeAnyActions, includeRemoveFromBlacklist, includeForgiveBlock: includeForgive), status, currentlyBlockedInstruction);
                }
            }

            // This is reached only for a status outside the five cases; CommandsForIPRange then
            // returns null.
            return null;
        }

        public IPLinkHandlerCommands CommandsForIPRange(IPRange range, IPLinkContext context)
        {
            var res = GetCommandsForIPRange(range, context);
            if (res == null)
                return null;
            return res.Item1;
        }

        public IIPInfoContract IPInfoContract
        {
            get { return this; }
        }


        /// <summary>
        /// The tracker is registered before its first update, so it starts with a current value and
        /// is refreshed on later ban changes. Its callback removes it from _trackers.
        /// </summary>
        public IPStatusTracker GetIsBlockedOrBannedTracker(IPRange range)
        {
            var tracker = new IPStatusTracker (range, t =>
            {
                RemoveTracker(t);
            });
            _trackers.Add(tracker);

            UpdateTracker(tracker);

            return tracker;
        }

        private void UpdateTracker(IPStatusTracker tracker)
        {
            var range = tracker.IPRange;
            var radarResult = IsCurrentlyBlocked(range);

            // Any ban instruction counts here, reportable or not, unlike the "Currently blocked"
            // row, which needs Reportable.
            tracker.IsBlockedOrBanned = radarResult != null;
        }

        private void RemoveTracker(IPStatusTracker t)
        {
            _trackers.Remove(t);
        }

        public Task<GeoIPResult> LookupGeoIP(IPAddress ipAddress)
        {
            // Forwards the lookup to GeoIPClient together with the universe.
            return GeoIPClient.Lookup(ipAddress, _universe);
        }
    }
}
