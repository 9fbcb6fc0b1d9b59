/*
 * Keeps the set of blocked addresses in step with the bans reported by every registered provider.
 * Recomputation runs as long-running jobs on one SerializedTaskQueue. Callers include the
 * repeating task, whitelist changes, provider status changes and Refresh, but nothing is
 * recomputed until StartAsync has run once. Each pass merges provider bans per IP range, applies
 * them through the ban applier, and hands newly added single addresses to an ActionBlock that
 * feeds the IpFilter. A one-shot timer, re-armed shortly after each minute boundary, drops
 * instructions whose end time has passed and sends them to every IBanChannel provider. The exit
 * token unhooks the handlers and disposes the timer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Threading.Tasks.Dataflow;
using System.Windows;
using NodaTime;
using Obvilin.Client;
using Obvilin.ClientCommon;
using Obvilin.ClientCommon.WPF;
using System.Reactive.Subjects;
using Obvilin.ClientCommon.Core;
using Obvilin.ProviderInterface;

public sealed class BanEnforcer
{
	public BanEnforcer(ClientServiceHost hq, CancellationToken exitToken)
	{
		this.m_banMechanics = hq.GetBanMechanics();
		this.m_whitelist = hq.GetWhitelist();
		this.m_hq = hq;
		this.m_exitToken = exitToken;
		this.m_whitelist.WhitelistChanged += this.OnWhitelistChanged;
		this.m_ipFilter = new IpFilter(hq);

		#region ActionBlock

		// Each posted BanUpdate only adds its addresses to the IpFilter; up to five updates may do
		// this concurrently, apart from the serialized queue.
		this.m_banBlock = new ActionBlock<BanUpdate>
		                  	((Action<BanEnforcer.BanUpdate>) this.RepeatableBanBlockManager,
		                  	 new ExecutionDataflowBlockOptions
		                  	 {
		                  	 	MaxDegreeOfParallelism = 5
		                  	 });

		#endregion
		#region RepeatingTask

		// Runs the recomputation without the start-up bypass on the shared serialized queue, so it
		// is never concurrent with other recomputations or with expiry checks; OnProviding
		// triggers it through SetNeedsToRun.
		this.m_repeatingBanTask = 
			new RepeatingTask
			(
				StringResolver.GetString(2036218541), 
				TimeSpan.FromSeconds(0.06), 
				() => 
					AddBanListAndBanRepeatingTask(false), 
				null, 
				true, 
				this.m_hqSchedulingTaskQueue
			);

		#endregion

		// Resolved addresses go to each IBanChannel as unbans and are then republished to
		// subscribers of GetAddressChanges.
		this.m_hq.getIPAddressResolverService().Subscribe(new Action<IPAddress[]>(this.OnNewBanResults));
		
		this.m_bannedAddresses = hq.GetBanMechanics().GetBannedAddresses();

		// Created without a due time; ScheduleTimerCheck arms it, and RemoveExpiredBans re-arms it
		// after each check.
		this.m_timerChecker = new Timer(new TimerCallback(this.OnTimedBlockChangeCheck));
		this.ScheduleTimerCheck();
		// Detaches handlers and stops the timer so nothing touches providers or reschedules after
		// shutdown.
		this.m_exitToken.Register((Action) (() => 
		{
			foreach (IBlockingClient provider in m_providers)
			    provider.RemoveStatusChangedHandler(OnProviding);
		    this.m_whitelist.WhitelistChanged -= this.OnWhitelistChanged;
		    this.m_timerChecker.Change(-1, -1);
		    this.m_timerChecker.Dispose();
		    this.m_timerChecker = null;
		    if (this.m_whitelistChanged != null)
		        this.m_whitelistChanged.Dispose();
		    this.m_whitelistChanged = null;
		}));
	}

	private void RepeatableBanBlockManager(BanEnforcer.BanUpdate ban)
	{
		this.m_ipFilter.AddAddresses(ban.GetAddresses());
	}

    public Subject<IPAddress[]> GetAddressChanges()
    {
        return this.m_newBanRequestSubscription;
    }

    private void OnNewBanResults(IPAddress[] bannedIPAddresses)
	{
	    foreach (IBanChannel provider in m_providers.OfType<IBanChannel>())
	    {
	        provider.ApplyUnbans(bannedIPAddresses);
	    }
		
		this.m_newBanRequestSubscription.OnNext(bannedIPAddresses);
	}


	private void ScheduleTimerCheck()
	{
		if (this.m_exitToken.IsCancellationRequested)
		    return;

		// Delay to 0.9 s past the next minute boundary, e.g. at second 15: 60 − 15 + 0.9 = 45.9 s.
		// Since end times are rounded to whole minutes, the check lands just after they fall due.
		Double num = 60 - (double) DateTime.Now.Second + 0.9;
		this.m_timerChecker.Change(TimeSpan.FromSeconds(num), TimeSpan.FromMilliseconds(-1.0));
	}

	/// <summary>
	/// Queued on the serialized queue so reading and replacing m_banForOlderThanDate never overlaps
	/// a recomputation pass.
	/// </summary>
	private void OnTimedBlockChangeCheck(object state)
	{
		this.m_hqSchedulingTaskQueue
		    .RunBrief(StringResolver.GetString(2036218605), 
		        () => this.RemoveExpiredBans(), 
		        new CancellationToken());
	}

	private void RemoveExpiredBans()
	{
		// Instructions whose end time is at or before now are removed from the tracked set, and
		// the check for the next minute is armed before they are dispatched.
		BanInstruction[] expiredBans = 
			this.m_banForOlderThanDate.Where(a => a.GetEndTime() <= DateTime.UtcNow).ToArray();
		this.m_banForOlderThanDate = this.m_banForOlderThanDate.Except(expiredBans).ToArray();
		this.ScheduleTimerCheck();

		if (expiredBans.Any())
		{
			// Dispatch to the channels happens off the queue, so slow providers do not hold up
			// queued jobs; it is skipped once the exit token is cancelled.
			Task.Factory.StartNew(() =>
			{
				foreach (IBanChannel channel in this.m_providers.OfType<IBanChannel>())
				{
					channel.ApplyBanInstructions(expiredBans);
				}
			}, this.m_exitToken);
		}
	}

	private void OnWhitelistChanged(object sender, EventArgs e)
	{
        AddBanListAndBanRepeatingTask(false);
	}

    public void RegisterSource(IBlockingClient provider)
	{
    	this.m_providers.Add(provider);
    	provider.AddStatusChangedHandler(OnProviding);
	}

	/// <summary>
	/// Provider status changes only mark the repeating task as pending, so a burst of changes can
	/// be served by fewer passes.
	/// </summary>
	void OnProviding(object sender, PayloadEventArgs e)
	{
		wLog2.Log(StringResolver.GetString(2036218624), 0);
		this.m_repeatingBanTask.SetNeedsToRun();
	}

	internal Task StartAsync()
	{
	    // Opens the gate checked in AddBanListAndBanRepeatingTask; the first pass passes true so
	    // it is never skipped by the skip counter.
	    m_ignoreSingleBan = true;
		return this.AddBanListAndBanRepeatingTask(true);
	}


	private Task AddBanListAndBanRepeatingTask(bool ignoreCheckForSingleBan)
	{
		// Before StartAsync, callers get the task that the first completed pass resolves, instead
		// of queuing work.
		if (!m_ignoreSingleBan)
		{
            wLog2.Log(StringResolver.GetString(2036218679), LogLevel.Info);
			return m_initialTask.Task;
		}
		
		return this.m_hqSchedulingTaskQueue.RunLongRunning(
		    StringResolver.GetString(2036218744),
		    () => this.AddBanListAndBanRepeatingTaskDelegate(ignoreCheckForSingleBan),
		    new CancellationToken());
	}

	private bool IsNotInLowerRange(IPAddress address)
	{
		// True for any address that SpecialIPAddresses does not class as internal or reserved.
		return !Obvilin.ClientCommon.Core.SpecialIPAddresses.IsInternalOrReserved(address);
	}

	internal void Refresh()
	{
		this.AddBanListAndBanRepeatingTask(ignoreCheckForSingleBan: false);
	}

	internal void ForceRefresh()
	{
		this.m_hq.WriteStatus(StringResolver.GetString(2036218781));
		// Differs from Refresh only by the status message; both go through the skip counter.
		this.AddBanListAndBanRepeatingTask(ignoreCheckForSingleBan: false);
	}

	#region Fields

	private readonly ClientServiceHost m_hq;
	private readonly CancellationToken m_exitToken;

	private readonly SerializedTaskQueue m_hqSchedulingTaskQueue = 
        new SerializedTaskQueue();

	private readonly Obvilin.ClientCommon.WPF.IWhitelist m_whitelist;

	private IDisposable m_whitelistChanged;

	private readonly Subject<IPAddress[]> m_newBanRequestSubscription = 
        new Subject<IPAddress[]>();

	private Timer m_timerChecker;

	private readonly IBanApplier m_banMechanics;

	private IpFilter m_ipFilter;

    private readonly List<IBlockingClient> m_providers = 
        new List<IBlockingClient>();

	/// <summary>
	/// Set once by StartAsync and never cleared.
	/// </summary>
	private bool m_ignoreSingleBan = false;

    /// <summary>
    /// Instructions from the last applied pass; RemoveExpiredBans prunes it each minute.
    /// </summary>
    private BanInstruction[] m_banForOlderThanDate = new BanInstruction[0];
    /// <summary>
    /// Filtered single addresses from the last applied pass, used to find which addresses are new.
    /// </summary>
    private System.Net.IPAddress[] m_bannedAddresses = new System.Net.IPAddress[0];
    private ActionBlock<BanUpdate> m_banBlock;
    /// <summary>
    /// Number of passes skipped in a row because a later job was already queued.
    /// </summary>
    private int m_countBanActions = 0;
    private RepeatingTask m_repeatingBanTask;

    /// <summary>
    /// Completed by the first pass that reaches the end; TrySetResult makes later completions
    /// no-ops.
    /// </summary>
    private TaskCompletionSource<bool> m_initialTask = new TaskCompletionSource<bool>();

	#endregion

    /// <summary>
    /// Carries one pass's newly added addresses and its full instruction list to the ActionBlock.
    /// </summary>
    private sealed class BanUpdate
	{
		private IPAddress[] m_ipAddressListToRemove;
		private BanInstruction[] m_ipAddressAndMaxDateListToReban;

		public BanUpdate
        	(IEnumerable<IPAddress> ipAddressListToRemove, 
        	IEnumerable<BanInstruction> ipAddressAndMaxDateListToReban)
		{
			this.m_ipAddressListToRemove = ipAddressListToRemove.ToArray<IPAddress>();
			this.m_ipAddressAndMaxDateListToReban = ipAddressAndMaxDateListToReban.ToArray<BanInstruction>();
		}

		public BanInstruction[] GetBans()
		{
			return this.m_ipAddressAndMaxDateListToReban;
		}

		public IPAddress[] GetAddresses()
		{
			return this.m_ipAddressListToRemove;
		}
	}

    #region BanManager

    private void AddBanListAndBanRepeatingTaskDelegate(bool ignoreCheckForSingleBan)
    {
        // Lazily concatenates every provider's bans; it is enumerated when grouped below.
        IEnumerable<BanInstruction> allReportedAddresses = 
            this.m_providers.SelectMany(j => j.GetBans());

        // Bans are merged by the string form of their range, so equal ranges from different
        // providers form one group.
        var uniqueAddressesAndMaxDates = 
            allReportedAddresses
            .GroupBy(a => a.IPRange.ToString())
            .ToArray();

        DateTime minDate = DateTime.UtcNow;

        Func<DateTime, DateTime> ceilByMinutes =
            (date) => {
                // Rounds up to the next minute, e.g. 10:04:37 becomes 10:05:00; at second 0 a full
                // minute is added, 10:05:00 becoming 10:06:00.
                int seconds = 60 - date.Second;
                return date.AddSeconds(seconds);
            };

        // Per range it takes the latest end time rounded up, whether any report is a blacklist or
        // reportable, and all blocking conditions. Ranges whose rounded end time is not after now
        // are dropped. BanInstruction.Create may expand one range into several instructions, and
        // the results are sorted by range.
        var allList = uniqueAddressesAndMaxDates
            .Select(a => new { 
                        addressList = a, 
                        addressToBan = a.First().IPRange,
                        lastAddedReport = ceilByMinutes(a.Max(a2 => a2.GetEndTime())),
                    })
            .Select(a => new {
                        addressList = a.addressList, 
                        addressToBan = a.addressToBan,
                        lastAddedReport = a.lastAddedReport,
                        hasBlacklist = a.addressList.Any(a2 => a2.IsBlacklist()),
                    })
            .Select(a => new {
                        addressList = a.addressList, 
                        addressToBan = a.addressToBan,
                        lastAddedReport = a.lastAddedReport,
                        hasBlacklist = a.hasBlacklist,
                        anyReportable = a.addressList.Any(b => b.IsReportable())
                    })
            .Select(a => new {
                        addressToBan = a.addressToBan,
                        lastAddedReport = a.lastAddedReport,
                        hasBlacklist = a.hasBlacklist,
                        anyReportable = a.anyReportable,
                        allConditions = a.addressList.SelectMany(j => j.GetAllBlockingConditions())
                    })
            .Where(a => a.lastAddedReport > minDate)
            .Select(a => {
                return new
                {
                    insts = BanInstruction.Create(a.addressToBan, a.lastAddedReport, a.anyReportable, a.hasBlacklist, this.m_whitelist, a.allConditions.ToArray())
                };
            })
            .SelectMany(a => a.insts, (e, i) => i)
            .OrderBy(a => a.IPRange, IPRangeComparer.Instance).ToArray();

        // Single-address, reportable instructions active now give the addresses that may go to the
        // IpFilter, minus internal or reserved ones.
        IPAddress[] newBannedAddresses = allList
            .Where(a => a.IsReportable() && a.IPRange.CoversSingleAddress && a.IsActiveAt(minDate))
            .Select(a => a.IPRange.FirstAddress).ToArray();
        IPAddress[] filteredAddresses = newBannedAddresses.Where(a => IsNotInLowerRange(a)).ToArray();
        IPAddress[] newAddedAddresses = filteredAddresses.Except(this.m_bannedAddresses).ToArray();

        if (!ignoreCheckForSingleBan)
        {
            // When a later job is already queued, this pass is skipped, but at most 14 times in a
            // row. The counter goes 1 to 14 with returns, and on the 15th skip it reaches 15, so
            // that pass runs and the counter resets.
            if (!this.m_hqSchedulingTaskQueue.IsLatestScheduledJob)
            {
                if (++this.m_countBanActions < 15)
                {
                    wLog2.Log(string.Format(StringResolver.GetString(2036218014), DateTime.UtcNow, this.m_countBanActions), 0);
                    return;
                }

                wLog2.Log(string.Format(StringResolver.GetString(2036218131), DateTime.UtcNow), 0);
                this.m_countBanActions = 0;
            }
        }

        // State is committed only after the skip check, so a skipped pass leaves the previous
        // snapshot intact.
        this.m_bannedAddresses = filteredAddresses;
        this.m_banForOlderThanDate = allList.ToArray();

        string addressListString = 
            string.Join(StringResolver.GetString(2036256699), allList.Select(a => a.IPRange.ToString()));
        wLog2.Log(string.Format(StringResolver.GetString(2036218267), addressListString, DateTime.UtcNow), 0);

        this.m_hq.WriteStatus
            (
                string.Format(StringResolver.GetString(2036218326), allList.Length, 
                    string.Join(StringResolver.GetString(2036256699), allList.Select(a => a.IPRange.ToString()))
                )
            );

        // After the applier finishes, a database change event is published on a background task.
        this.m_banMechanics.ApplyBans(allList, () => 
        {
            Task.Factory.StartNew(() =>
            {
                wLog2.Log(StringResolver.GetString(2036218367), LogLevel.Info);
                this.m_hq.GetObvilinEventService().Publish(new DatabaseChangeServiceEvent(StringResolver.GetString(2036218432)), false);
                wLog2.Log(StringResolver.GetString(2036218475), LogLevel.Info);
            });
        });

        // Only addresses not in the previous snapshot are posted, so each reaches the IpFilter
        // once per appearance.
        BanUpdate banAction = new BanUpdate(newAddedAddresses, allList);
        this.m_banBlock.Post(banAction);
        m_initialTask.TrySetResult(true);
    }

    #endregion
}
