/*
 * Turns license changes into throttled notification emails, mirrors license and product data into
 * the host's state tree, and runs upgrade requests for named options. An upgrade request cancels
 * any earlier listener, checks for a stored failure, a usable license, a matching rule and enough
 * disk space, then starts a progress pump and the upgrade tasks side by side.
 * UpgradeOptionDispatcher holds the callback back until both the source is ready and the expected
 * token has come in. The small context classes carry the values that callbacks passed to the
 * workflow need.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Obvilin.BlipData.Common;
using Obvilin.Service.Shared;
using Obvilin.UpdateCommon;

internal sealed partial class BlipHostController :
	ConfiguredService
{
	public sealed partial class LicenseEmailNotifier :
		ServiceBase
	{
		/// <summary>
		/// Each member tells apart one kind of license email, so the send record for one kind does
		/// not hold back the others.
		/// </summary>
		private enum ParticularLicenseEmail : byte
		{
			NoLicenseNoTrial,
			NoContactWithLicenseServerWillExpire,
			NoContactWithLicenseServerHasExpired
		}

		/// <summary>
		/// The two state checks are independent, but a snapshot has one state, so at most one
		/// branch sends mail per call.
		/// </summary>
		private void NotifyLicenseProblems((ScheduleState?, ReportSnapshot, bool, ClientStateDatabase) licenseChange)
		{
			SmtpReportSender? sender = licenseProvider.GetCurrent();
			if (sender != null && sender.HasRecipients(ReportKind.LicenseInfo))
			{
				string hostName = WeeklyReportScheduler.GetLocalHostName();
				string nl = Environment.NewLine;
				(ScheduleState? schedule, ReportSnapshot info, _, ClientStateDatabase database) = licenseChange;
				if (info.GetState() == LicenseState.NoValidLicenseTokenOrTrial)
				{
					string emailBody = $"Blip is not licensed on the computer {hostName}!{nl}{nl}The license token on this computer is incorrect or has been deactivated by our license server. Another possibility is that you are running Blip in trial mode, and the trial period is over.{nl}{nl}If you have purchased a license please reinstall it. To purchase or get a valid trial license please visit {EventCodes.NewObvilinWebsiteUrl}.";
					SendLicenseEmail(emailBody, ParticularLicenseEmail.NoLicenseNoTrial, database);
				}
				DateTime nowUtc = DateTime.UtcNow;
				if (info.GetState() == LicenseState.NoContactWithLicenseServer)
				{
					// In the no-contact state a grace deadline is required; if
					// GetAllowRunningUntil returned null here, Value would throw
					// InvalidOperationException.
					DateTime licenseTimeout = info.GetAllowRunningUntil()!.Value;
					DateTime? dateWhenTrialWillExpire = schedule?.GetScheduledAt();
					// Empty unless a schedule exists, and it is only put into the has-expired
					// message.
					string trialExpiryDate = dateWhenTrialWillExpire.HasValue ? $". The trial will stop working on {dateWhenTrialWillExpire.Value.ToShortDateString()} at {dateWhenTrialWillExpire.Value.ToShortTimeString()}" : string.Empty;
					// A deadline already behind the current UTC time selects the expired email;
					// for example, a deadline of yesterday gives HasExpired, and one of tomorrow
					// gives WillExpire.
					if (info.GetAllowRunningUntil() < nowUtc)
					{
						string emailBody = $"Blip licensing service on the computer {hostName} could not contact the license server. Make sure that the internet access is available on https://license.example using https protocol and port 443. The license grace period{trialExpiryDate} has expired on {licenseTimeout.ToShortDateString()} and Blip can no longer be run.";
						SendLicenseEmail(emailBody, ParticularLicenseEmail.NoContactWithLicenseServerHasExpired, database);
						return;
					}
					else
					{
						string emailBody = $"Blip licensing service on the computer {hostName} could not contact the license server. Make sure that the internet access is available on https://license.example using https protocol and port 443. Blip can continue to run until {licenseTimeout.ToShortDateString()}, after that a new contact with the license server will be mandatory.";
						SendLicenseEmail(emailBody, ParticularLicenseEmail.NoContactWithLicenseServerWillExpire, database);
					}
				}
			}
		}

		private void UpdateLicenseState(ReportSnapshot info)
		{
			logger.LogInformation("Received running license information: {LicenseValidity}, updated at {LicenseUpdated}, is running online {IsOnline}.", info.GetState(), info.GetAllowRunningUntil(), info.GetIsOffline());
			// The offline flag and the running deadline go to separate state nodes, so each can
			// change without rebuilding the other.
			hostRoot.Basic.License.ProblemReachingLicenseServer.Update(info.GetIsOffline());
			hostRoot.Basic.License.AllowRunningUntil.Update(info.GetAllowRunningUntil());
		}

		private void UpdateLicenseStatus(ScheduleState? productLicenseInfo)
		{
			logger.LogInformation("Received license product information: {CanOperate}, {DailyReportServer}, {ExpiringAt}, {ReadableLicenseKey}.", productLicenseInfo?.GetIsActive(), productLicenseInfo?.GetIsVisible(), productLicenseInfo?.GetScheduledAt(), productLicenseInfo?.GetExpiresAt());
			// A null product record becomes a LicenseStatus with all four parts null, so the state
			// is cleared rather than left holding old values.
			hostRoot.Basic.License.LicenseStatus.Update(productLicenseInfo == null ? new LicenseStatus(null, null, null, null) : new LicenseStatus(productLicenseInfo.GetIsActive(), productLicenseInfo.GetIsVisible(), productLicenseInfo.GetScheduledAt(), productLicenseInfo.GetExpiresAt()));
		}

		protected override void OnExecute(in CancellationToken halting)
		{
			logger.LogInformation("Notifications service set to initializing.");
		}

		/// <summary>
		/// LicenseCanBeSentAgain gates each email kind on its own, and the send time is written
		/// back with SetParticularLicenseEmailSent only after queueing, so a skipped send leaves
		/// the record unchanged.
		/// </summary>
		private void SendLicenseEmail(string mailBody, ParticularLicenseEmail particularLicenseEmail, ClientStateDatabase database)
		{
			if (!LicenseCanBeSentAgain(database, particularLicenseEmail))
			{
				return;
			}
			// The sender is read again rather than passed in, so a sender or recipient list that
			// has changed since the caller checked is honoured.
			SmtpReportSender? sender = licenseProvider.GetCurrent();
			if (sender != null && sender.HasRecipients(ReportKind.LicenseInfo))
			{
				string subject = string.Format(EventCodes.SupportEmailSubjectPrefix, WeeklyReportScheduler.GetLocalHostName());
				sender.QueueReport(new NotificationMessage(ReportKind.LicenseInfo, subject, mailBody, null));
				SetParticularLicenseEmailSent(database, particularLicenseEmail, DateTime.UtcNow);
			}
		}

		protected override void OnStart()
		{
			logger.LogInformation("Notifications service start to process commands.");
			SmtpReportSender? sender = licenseProvider.GetCurrent();
			if (sender != null)
			{
				sender.HasRecipients(ReportKind.LicenseInfo);
			}
		}

		protected override void OnMessage(string reason)
		{
			logger.LogInformation("Notifications service set to terminate with reason \"{TerminateReason}\".", reason);
		}
	}

	/// <summary>
	/// Waits for two events in any order, source ready and a matching token, and then runs the
	/// completion callback.
	/// </summary>
	private sealed class UpgradeOptionDispatcher
	{
		private Action onComplete;
		private bool isSourceReady;
		private bool isTokenReceived;
		/// <summary>
		/// Until SetToken is called this stays null, and a Guid never equals null, so every token
		/// is ignored up to that point.
		/// </summary>
		private Guid? expectedToken;
		/// <summary>
		/// Once set, it is never cleared, so both marks and any completion stop for good.
		/// </summary>
		private bool isCancelled;

		public UpgradeOptionDispatcher(Action onComplete)
		{
			this.onComplete = onComplete;
		}

		public void SetToken(Guid token)
		{
			expectedToken = token;
		}

		public void Cancel()
		{
			isCancelled = true;
		}

		public void MarkSourceReady()
		{
			if (isCancelled)
			{
				return;
			}
			isSourceReady = true;
			TryComplete();
		}

		private void TryComplete()
		{
			if (isCancelled)
			{
				return;
			}
			if (isSourceReady && isTokenReceived)
			{
				// Swapping in an empty action means the real callback runs at most once, even if
				// both marks arrive again.
				Interlocked.Exchange(ref onComplete, () => { }).Invoke();
			}
		}

		public void MarkTokenReceived(Guid token)
		{
			if (isCancelled)
			{
				return;
			}
			if (token != expectedToken)
			{
				return;
			}
			isTokenReceived = true;
			TryComplete();
		}
	}

	/// <summary>
	/// Holds what an upgrade check needs: the controller, the license id and the channel for
	/// replies.
	/// </summary>
	private sealed class OwnerContext
	{
		public BlipHostController owner = null!;
		public Guid licenseId;
		public Action<BlipMessageFromService> onMessage = null!;

		internal async Task RunUpgradeAsync()
		{
			AccountOperationsHelper helper = new AccountOperationsHelper();
			helper.Parent = this;
			helper.Context = owner.ruleEngine.CurrentDatabase.GetCurrent();
			// The install id is recorded before the check starts, so it is already in place while
			// the check runs.
			owner.activeInstallId = licenseId;
			UpgradeWorkflow.UpgradeFailure? failure = await UpgradeWorkflow.CheckForUpgradeAsync(helper.Context.GetSession(), owner.settingsStore, owner.loggerFactory, helper.ApplyMatchedOperation);
			if (failure != null)
			{
				// On failure the upgrade data is parsed again into the operations state before the
				// failure reply is sent to the caller.
				owner.ParseAndApplyUpgrade(helper.Context.GetSession(), owner.hoster.Basic.Operations);
				onMessage(new BlipUpgradeFailureResponseMessageFromService(failure.Message, failure.Reason.ToString(), failure.TargetId));
			}
		}
	}

	/// <summary>
	/// Each step that rejects the request writes a failure record naming the option and license; a
	/// request that passes all checks first writes a record with no failure code, clearing any
	/// earlier one.
	/// </summary>
	private async Task HandleUpgradeOptionAsync(string upgradeName, Guid licenseId, Action<BlipMessageFromService> onMessage)
	{
		UpgradeContext context = new UpgradeContext();
		context.optionName = upgradeName;
		context.owner = this;
		context.licenseId = licenseId;
		context.onMessage = onMessage;
		context.logger = loggerFactory.CreateLogger(StringTable.GetPropertyName(-1584450892));
		// Only one listener is live at a time: a newer request cancels the older one, so its
		// callback can no longer run.
		UpgradeOptionDispatcher? previousListener = activeListener;
		if (previousListener != null)
		{
			context.logger.LogInformation(StringTable.GetPropertyName(-1584450915));
			previousListener.Cancel();
			activeListener = null;
		}
		AppConfig failureFile = settingsStore.GetConfigDirectory().GetFile(StringTable.GetPropertyName(-1584450953));
		if (failureFile.Exists())
		{
			string? failureText = FileReader.ReadText(failureFile);
			// A failure code left in the config folder ends the request; text that does not parse
			// as a FailureCode is ignored and the request goes on.
			if (failureText != null && Enum.TryParse(failureText, out UpdateSharedConstants.FailureCode failureCode))
			{
				hoster.Basic.Operations.AttemptedUpgradeOptionFailure.Update(new AttemptedUpgradeOptionFailure(context.optionName, context.licenseId, failureCode.ToString()));
				return;
			}
		}
		ReportSnapshot license = runtimeHost.GetLicenseState().GetCurrent();
		// Only Trial and ValidLicenseToken may upgrade; every other state is reported as
		// NotLicensed.
		if (license.GetState() != LicenseState.Trial && license.GetState() != LicenseState.ValidLicenseToken)
		{
			hoster.Basic.Operations.AttemptedUpgradeOptionFailure.Update(new AttemptedUpgradeOptionFailure(context.optionName, context.licenseId, UpdateSharedConstants.FailureCode.NotLicensed.ToString()));
			return;
		}
		hoster.Basic.Operations.AttemptedUpgradeOptionFailure.Update(new AttemptedUpgradeOptionFailure(context.optionName, context.licenseId, null));
		// The secondary rules are searched first, and the primary rules only when none of them
		// match; no match in either ends the request with no further message.
		AccountEntry? option = secondaryRules.FirstOrDefault(context.MatchesOption) ?? primaryRules.FirstOrDefault(context.MatchesOptionFallback);
		if (option == null)
		{
			return;
		}
		DownloadProgressPump pump = new DownloadProgressPump();
		pump.upgradeContext = context;
		DirectoryInfo dataDirectory = new DirectoryInfo(settingsStore.GetDataFolder().GetFullPath());
		DriveInfo drive = new DriveInfo(dataDirectory.Root.FullName);
		// AvailableFreeSpace is in bytes, so the drive holding the data folder needs at least
		// 498073600 bytes, about 475 MiB, free.
		if (drive.AvailableFreeSpace < 498073600L)
		{
			hoster.Basic.Operations.AttemptedUpgradeOptionFailure.Update(new AttemptedUpgradeOptionFailure(pump.upgradeContext.optionName, pump.upgradeContext.licenseId, UpdateSharedConstants.FailureCode.InsufficientDiskSpace.ToString()));
			return;
		}
		// The dispatcher is created and stored before the pump starts, so the completion path that
		// leads to Deliver is in place first.
		pump.upgradeHandler = new UpgradeOptionDispatcher(pump.upgradeContext.Deliver);
		activeListener = pump.upgradeHandler;
		pump.currentSettings = null;
		pump.pendingSettings = null;
		pump.stopped = false;
		pump.stopRequested = false;
		Task.Run(() => pump.RunAsync());
		Task<UpdateSharedConstants.FailureCode> upgradeTask;
		// If ApplyUpgradeAsync throws before returning a task, the pump is flagged as stopped so
		// it does not go on waiting, and the exception is passed on.
		try
		{
			upgradeTask = ApplyUpgradeAsync(option, pump.SetSettings, pump.RequestStop, pump.upgradeContext.logger);
		}
		catch
		{
			pump.stopped = true;
			throw;
		}
		await UpgradeWorkflow.ApplyUpgradeAsync(option, pump.upgradeContext.licenseId, ruleEngine.CurrentDatabase.GetCurrent().GetSession(), settingsStore, licenseService, hoster.Basic.Operations, loggerFactory, httpClientFactory, pump.HandleUpgradeId);
		// The continuation is attached only after the workflow call has finished, and it is not
		// awaited, so this method can return before the upgrade task ends.
		upgradeTask.ContinueWith(task => pump.OnUpgradeCompleted(task));
	}

	/// <summary>
	/// A service that watches the client session and passes hub events on through the publish
	/// action it is given.
	/// </summary>
	public sealed class RelayMessage :
		ServiceBase
	{
		private ILogger<RelayMessage> logger;
		private readonly NodeCertificateService hostContext;
		private StateObservable<ClientSession> licenseSource;
		private readonly StateObservable<ClientStateDatabase?> tokenSource;
		private readonly StateObservable<BlockDatabase?> operationSource;
		private readonly AppContext dispatcher;
		private readonly Action<EventHub.HubEventArgs> publishAction;
		private EventHub? currentWatcher;
		private readonly ILogger<EventHub> watcherLogger;

		public RelayMessage(ILoggerFactory loggerFactory, NodeCertificateService hostContext, StateObservable<ClientSession> licenseSource, StateObservable<ClientStateDatabase?> tokenSource, StateObservable<BlockDatabase?> operationSource, AppContext dispatcher, Action<EventHub.HubEventArgs> publishAction) :
			base(new[] { typeof(ClientSession), typeof(MessageSubscription<ReportSettingsWatcher>) })
		{
			this.hostContext = hostContext;
			this.licenseSource = licenseSource;
			this.tokenSource = tokenSource;
			this.operationSource = operationSource;
			this.dispatcher = dispatcher;
			this.publishAction = publishAction;
			this.logger = loggerFactory.CreateLogger<RelayMessage>();
			this.watcherLogger = loggerFactory.CreateLogger<EventHub>();
			this.Watch<ClientSession>(licenseSource);
		}

		private bool HasSubscription()
		{
			// A subscription exists exactly when the current session has a paired id.
			return licenseSource.GetCurrent().GetPairedId().HasValue;
		}

		private void Publish(EventHub.HubEventArgs eventArgs)
		{
			publishAction(eventArgs);
		}

		protected override void OnStart()
		{
			logger.LogInformation(StringTable.GetPropertyName(-1584452388));
			currentWatcher = null;
		}

		protected override void OnMessage(string reason)
		{
			logger.LogInformation(StringTable.GetPropertyName(-1584452458), reason);
		}

		/// <summary>
		/// When no block database is loaded, the trigger does nothing.
		/// </summary>
		private void OnTriggered(Unit _)
		{
			BlockDatabase? blockDatabase = operationSource.GetCurrent();
			if (blockDatabase != null)
			{
				blockDatabase.StampPendingBlockSigningRecords();
			}
		}
	}

	/// <summary>
	/// Holds the key and cache flag for a deferred registration attempt on the controller's host
	/// context.
	/// </summary>
	private sealed class ExpiryChecker
	{
		public BlipHostController owner = null!;
		public string key = null!;
		public bool ignoreCache;

		internal async Task CheckAsync()
		{
			await owner.hostContext.TryRegisterAsync(key, ignoreCache);
		}
	}

	/// <summary>
	/// Holds a threshold for filtering pairs by value.
	/// </summary>
	private sealed class ItemContext
	{
		public int threshold;

		internal bool IsBelow(KeyValuePair<string, int> item)
		{
			// A strict comparison: with a threshold of 5, a value of 4 passes and 5 does not.
			return item.Value < threshold;
		}
	}

	/// <summary>
	/// Carries one upgrade request's option, license, reply channel and logger into the callbacks
	/// that the rule search and the dispatcher invoke.
	/// </summary>
	private sealed class UpgradeContext
	{
		public string optionName = null!;
		public BlipHostController owner = null!;
		public Guid licenseId;
		public Action<BlipMessageFromService> onMessage = null!;
		public ILogger logger = null!;

		internal bool MatchesOption(AccountEntry entry)
		{
			return entry.Name == optionName;
		}

		internal bool MatchesOptionFallback(AccountEntry entry)
		{
			return entry.Name == optionName;
		}

		/// <summary>
		/// This is the callback the dispatcher runs once, after the source is ready and the token
		/// matches; it hands the request to RunInBackground.
		/// </summary>
		internal void Deliver()
		{
			owner.RunInBackground(optionName, licenseId, onMessage);
		}
	}
}
