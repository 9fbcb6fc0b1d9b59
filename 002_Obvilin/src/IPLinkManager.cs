using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using Obvilin.Client;
using Obvilin.Client.Repository;
using Obvilin.ClientCommon;
using Obvilin.ClientCommon.Core;
using Obvilin.ClientCommon.WPF;
using Obvilin.ProviderInterface;

/// <summary>Handles IP commands and info</summary>
internal sealed partial class IPLinkManager : IIPLinkHandler, IIPInfoContract
{
    private readonly ClientServiceHost environment;
    private List<IPStatusTracker> ipStatusTrackers = new List<IPStatusTracker>();

    public IPLinkManager(ClientServiceHost environment)
    {
        this.environment = environment;
        // Every tracker is refreshed whenever blacklists or whitelists change, so bound UI
        // elements stay current without polling.
        this.environment.GetBlacklistsAndWhitelistsChangedEvent().SubscribeOnCurrentSyncContext(new BanInstructionsHandler((BanInstruction[] bans) =>
        {
            // Copied to an array because a tracker update can lead to trackers being removed from
            // the list while it is being iterated.
            var trackers = this.ipStatusTrackers.ToArray();
            foreach (var tracker in trackers)
                this.UpdateIPStatusTracker(tracker);
        }));
    }

    /// <summary>Builds the record of the communication object</summary>
    public IPLinkInfoRow[] InfoRowsForIPRange(IPRange range, IPLinkContext context)
    {
        var rows = new List<IPLinkInfoRow>();

        var rangeShortName = range.ToString();

        var actions = PrepareActionsForIPRange(range, context);
        var commands = actions.Item1;
        var status = actions.Item2;
        var banInstruction = actions.Item3;

        // Blacklist-driven bans are left out here because the list status row below already
        // reports them.
        var hasBanInstruction = banInstruction != null && banInstruction.Reportable && !banInstruction.FromBlacklist;
        if (hasBanInstruction)
            rows.Add(new IPLinkInfoRowInfo("Blocked until " + banInstruction.EndDateUTC.ToLocalTime().ToString("yyyy-MM-dd HH:mm")));

        switch (status)
        {
            case RangeStatus.None:
                break;
            case RangeStatus.Whitelisted:
                rows.Add(new IPLinkInfoRowInfo("Belongs to local whitelist"));
                break;
            case RangeStatus.LocallyBlacklisted:
                rows.Add(new IPLinkInfoRowInfo("Belongs to local blacklist"));
                break;
            case RangeStatus.CloudBlacklisted:
                rows.Add(new IPLinkInfoRowInfo("Belongs to cloud blacklist"));
                break;
            case RangeStatus.Internal:
                rows.Add(new IPLinkInfoRowInfo("Internal network communication"));
                break;
            default:
                // Any RangeStatus value added later must get a row here, or building the menu
                // throws.
                throw new ArgumentOutOfRangeException();
        }

        // Actions are still listed when unlicensed, but they are built disabled, since the last
        // argument of each command row is !licensed.
        var licensed = ConnectionState.GetState() == ServiceState.Started && ConnectionState.IsAlive();

        var isSingleAddress = range.CoversSingleAddress;
        if (isSingleAddress)
        {
            var theIP = range.FirstAddress;
            // The host name lookup runs only for single internal or local-subnet addresses, not
            // for arbitrary remote ones.
            var interfaceExists = SpecialIPAddresses.InternalIPBag.Contains(theIP)
                || LocalIPs.GetRangesOfLocalInterfacesSubnet().Any(r => r.ContainsOverlap(range));

            if (interfaceExists)
            {
                // The DNS lookup runs on a background task so the menu opens without waiting; a
                // failed lookup shows a placeholder instead of throwing.
                rows.Add(new IPLinkInfoRowAsyncInfo("Public hostname: ", Task.Factory.StartNew<string>(() =>
                {
                    try
                    {
                        var hostEntry = System.Net.Dns.GetHostEntry(range.FirstAddress);
                        return hostEntry.HostName;
                    }
                    catch (System.Net.Sockets.SocketException)
                    {
                        return "<no DNS record>";
                    }
                })));
            }
        }

        rows.Add(new IPLinkInfoRowCommand("Copy " + (isSingleAddress ? "IP" : "range"), () => CopyIPRangeToClipboard(range), false));

        if (!isSingleAddress)
            rows.Add(new IPLinkInfoRowCommand("Copy each IP of range to clipboard", () => CopyAllIPRangeAddressesToClipboard(range), false));

        // Link commands
        if (commands == null)
        {
            rows.Add(new IPLinkInfoRowSeparator());
            rows.Add(new IPLinkInfoRowInfo("No actions apply"));
        }
        else
        {
            var commandsRows = new List<IPLinkInfoRow>();

            if (commands.AddToBlacklist != null)
                commandsRows.Add(new IPLinkInfoRowCommand(StringResolver.GetString(2036243923) + rangeShortName + StringResolver.GetString(2036243940),
                    () => commands.AddToBlacklist("Blocked until " + DateTime.Now.ToString("yyyy-MM-dd HH:mm")), !licensed));
            if (commands.RemoveFromBlacklist != null)
                commandsRows.Add(new IPLinkInfoRowCommand("Remove " + rangeShortName + " from blacklist",
                    () => commands.RemoveFromBlacklist(), !licensed));
            if (commands.AddToWhitelist != null)
                commandsRows.Add(new IPLinkInfoRowCommand(StringResolver.GetString(2036243923) + rangeShortName + StringResolver.GetString(2036244000),
                    () => commands.AddToWhitelist("Whitelisted until " + DateTime.Now.ToString("yyyy-MM-dd HH:mm")), !licensed));
            if (commands.ForgiveBlock != null)
                commandsRows.Add(new IPLinkInfoRowCommand("Remove from firewall before ban ends", () => commands.ForgiveBlock(), !licensed));

            // Without a license the commands get a header and separator to mark them as available
            // but disabled; when licensed they are appended directly.
            if (!licensed && commandsRows.Any())
            {
                rows.Add(new IPLinkInfoRowSeparator());
                rows.Add(new IPLinkInfoRowInfo("Available actions:"));
                rows.AddRange(commandsRows);
            }

            if (licensed && commandsRows.Any())
            {
                rows.AddRange(commandsRows);
            }
        }

        return rows.ToArray();
    }

    /// <summary>Copies the specified text to the clipboard</summary>
    private void CopyTextToClipboard(string text)
    {
        // Clipboard access must run on a dispatcher thread, and any clipboard failure, such as the
        // clipboard being held by another process, is swallowed.
        Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
        {
            try
            {
                Clipboard.SetText(text);
            }
            catch { }
        }), new object[0]);
    }

    /// <summary>Copies the CIDR masks covering the specified range as text to the clipboard</summary>
    private void CopyAllIPRangeAddressesToClipboard(IPRange range)
    {
        // Each CIDR mask goes on its own line, so a range that is not CIDR-aligned copies as
        // several lines.
        var text = String.Join(Environment.NewLine, range.GetCIDRMasks().Select(m => m.ToString()));
        CopyTextToClipboard(text);
    }

    /// <summary>Copies the specified range as text to the clipboard</summary>
    private void CopyIPRangeToClipboard(IPRange range)
    {
        var text = range.ToString();
        CopyTextToClipboard(text);
    }

    /// <summary>Determines the status of an IP range</summary>
    public RangeStatus GetRangeListStatus(IPRange range)
    {
        // The checks run in a fixed order, so a range that is on both the whitelist and a
        // blacklist reports as Whitelisted. All the checks use exact matches, so an address inside
        // a listed wider range still reports None.
        var repoFactory = environment.GetRepositoryFactory();

        // Is in whitelist?
        var whitelist = new WhitelistRepository(repoFactory);
        if (whitelist.IsExactlyWhitelisted(range))
            return RangeStatus.Whitelisted;

        // Is in local blacklist?
        var localBlacklist = new LocalBlacklistRepository(repoFactory);
        if (localBlacklist.IsExactlyBlacklisted(range))
            return RangeStatus.LocallyBlacklisted;

        // Is in cloud blacklist?
        var globalBlacklist = new GlobalBlacklistRepository(repoFactory);
        if (globalBlacklist.IsExactlyBlacklisted(range))
            return RangeStatus.CloudBlacklisted;

        return RangeStatus.None;
    }

    /// <summary>Gets the currently banned info for an IP range</summary>
    public RadarModels.RBanInstruction GetCurrentBanInstruction(IPRange range)
    {
        var factory = environment.GetRepositoryFactory();
        var banRepo = new FirewallBanInstructionRepository(factory);
        var ban = banRepo.IsExactlyCurrentlyBlocked(range);
        return ban == null ? null : ban.ToRadarModel();
    }

    /// <summary>Adds the specified IP range to the local blacklist</summary>
    public void AddRangeToBlacklist(IPRange range, string banReason)
    {
        var repoFactory = environment.GetRepositoryFactory();
        var localBlacklist = new LocalBlacklistRepository(repoFactory);
        localBlacklist.AddBlacklistEntry(range, banReason);

        var busClient = environment.GetBusClient();
        // The event is published after the repository write, so listeners reread data that already
        // contains the change.
        busClient.Publish(new BlacklistRecommendationsChangedServiceEvent(StringResolver.GetString(2036244108)), true);
    }

    /// <summary>Adds local whitelist entry for the specified range</summary>
    public void AddRangeToWhitelist(IPRange range, string acceptReason)
    {
        var repoFactory = environment.GetRepositoryFactory();
        var whitelist = new WhitelistRepository(repoFactory);
        whitelist.AddIPRange(range, acceptReason);

        var busClient = environment.GetBusClient();
        // The event is published after the repository write, so listeners reread data that already
        // contains the change.
        busClient.Publish(new DatabaseChangeServiceEvent("Whitelist relaxed"), true);
    }

    /// <summary>Removes the specified IP range from the local blacklist</summary>
    public void RemoveRangeFromBlacklist(IPRange range)
    {
        var repoFactory = environment.GetRepositoryFactory();
        var localBlacklist = new LocalBlacklistRepository(repoFactory);
        localBlacklist.RemoveBlacklistEntryRange(range);

        var busClient = environment.GetBusClient();
        // The event is published after the repository write, so listeners reread data that already
        // contains the change.
        busClient.Publish(new BlacklistRecommendationsChangedServiceEvent(StringResolver.GetString(2036244108)), true);
    }

    /// <summary>Creates a command bag for the specified IP range</summary>
    private IPLinkHandlerCommands MakeIPCommands(IPRange range, bool add_blacklist, bool remove_blacklist, bool add_whitelist, bool forgive_block)
    {
        // Unban/unwhitelisting own IP
        bool isOwnIP = true;
        // Ranges are never treated as the machine's own address; only a single address that
        // matches a local interface has every command withheld, so the host cannot blacklist or
        // whitelist itself.
        if (range.CoversSingleAddress)
        {
            var ownIPs = LocalIPs.GetLocalIPs();
            var clickedIP = range.FirstAddress;
            // The variable is true when the clicked address is not one of this machine's own
            // addresses, despite its name.
            isOwnIP = ownIPs.All(ip => !ip.Equals(clickedIP)); // is not own IP
        }

        Action<string> addBlacklist = add_blacklist && isOwnIP ? (banReason => AddRangeToBlacklist(range, banReason)) : (Action<string>)null;
        Action removeBlacklist = remove_blacklist && isOwnIP ? () => RemoveRangeFromBlacklist(range) : (Action)null;
        Action<string> addWhitelist = add_whitelist && isOwnIP ? (banReason => AddRangeToWhitelist(range, banReason)) : (Action<string>)null;
        // A pardon targets one address, so it is offered only for single-address ranges.
        Action forgive = forgive_block && isOwnIP && range.CoversSingleAddress ? () => ForgiveBlock(range.FirstAddress) : (Action)null;

        return new IPLinkHandlerCommands(addBlacklist, removeBlacklist, addWhitelist, forgive);
    }

    /// <summary>Pardons the specified IP from its current block</summary>
    private void ForgiveBlock(IPAddress address)
    {
        var gateway = environment.GetFirewallGateway();
        // The pardon is stamped with the current UTC time and passed to the firewall gateway as an
        // accept entry.
        gateway.AddAccept(new BanPardon(address, DateTime.UtcNow), false);
    }

    /// <summary>Coordinates the ban and whitelist rows for the specified context</summary>
    private Tuple<IPLinkHandlerCommands, RangeStatus, RadarModels.RBanInstruction> PrepareActionsForIPRange(IPRange range, IPLinkContext context)
    {
        var status = GetRangeListStatus(range);

        // Find out if the IP is radar blocked
        bool mightBeCloudBlocked = false;
        RadarModels.RBanInstruction radarBan = null;
        // The current ban is looked up only for unlisted ranges; for listed ranges radarBan stays
        // null, so mightBeCloudBlocked is false and no pardon is offered.
        if (status == RangeStatus.None)
        {
            radarBan = GetCurrentBanInstruction(range);
            mightBeCloudBlocked = radarBan != null && radarBan.Reportable;
        }

        switch (status)
        {
            case RangeStatus.None:
                // The case table decides which actions are allowed: a whitelisted range can only
                // be blacklisted, a locally blacklisted one can only be removed, and a
                // cloud-blacklisted one can only be whitelisted.
                return Tuple.Create(MakeIPCommands(range, add_blacklist: true, remove_blacklist: false, add_whitelist: true, forgive_block: mightBeCloudBlocked), status, radarBan);
            case RangeStatus.Whitelisted:
                return Tuple.Create(MakeIPCommands(range, add_blacklist: true, remove_blacklist: false, add_whitelist: false, forgive_block: false), status, radarBan);
            case RangeStatus.LocallyBlacklisted:
                return Tuple.Create(MakeIPCommands(range, add_blacklist: false, remove_blacklist: true, add_whitelist: false, forgive_block: mightBeCloudBlocked), status, radarBan);
            case RangeStatus.CloudBlacklisted:
                return Tuple.Create(MakeIPCommands(range, add_blacklist: false, remove_blacklist: false, add_whitelist: true, forgive_block: mightBeCloudBlocked), status, radarBan);
            case RangeStatus.Internal:
                return Tuple.Create(MakeIPCommands(range, add_blacklist: true, remove_blacklist: false, add_whitelist: true, forgive_block: mightBeCloudBlocked), status, radarBan);
            default:
                // An unknown status yields null, which callers treat as "no actions".
                return null;
        }
    }

    /// <summary>Returns commands that are relevant for the given IP range</summary>
    public IPLinkHandlerCommands CommandsForIPRange(IPRange range, IPLinkContext context)
    {
        var actions = PrepareActionsForIPRange(range, context);
        return actions == null ? null : actions.Item1;
    }

    public IIPInfoContract IPInfoContract
    {
        get
        {
            return this;
        }
    }

    /// <summary>Returns an IP status tracker that can be bound to a UI element to track the blocked or banned status of an IP range</summary>
    public IPStatusTracker GetIsBlockedOrBannedTracker(IPRange range)
    {
        // The tracker removes itself from the list through this callback, so refreshes stop for
        // trackers that are no longer used.
        var tracker = new IPStatusTracker(range, t =>
        {
            RemoveIPStatusTracker(t);
        });
        this.ipStatusTrackers.Add(tracker);
        // The status is computed right away so the tracker holds a valid state before it is bound.
        UpdateIPStatusTracker(tracker);
        return tracker;
    }

    /// <summary>Updates the status for the specified tracker</summary>
    private void UpdateIPStatusTracker(IPStatusTracker tracker)
    {
        var range = tracker.IPRange;
        var ban = GetCurrentBanInstruction(range);
        tracker.IsBlockedOrBanned = ban != null;
    }

    /// <summary>Removes a tracker object from internal tracking system</summary>
    private void RemoveIPStatusTracker(IPStatusTracker range)
    {
        this.ipStatusTrackers.Remove(range);
    }

    /// <summary>Performs a geo-IP lookup for the specified address</summary>
    public Task<Obvilin.ClientCommon.GeoIPResult> LookupGeoIP(IPAddress address)
    {
        return GeoIPLookup.LookupGeoIP(address, this.environment);
    }
}
