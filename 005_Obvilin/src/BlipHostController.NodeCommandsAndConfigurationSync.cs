/*
 * Helper classes behind the host controller that carry service commands, progress reports and
 * configuration state between a client session, the service and the hosted data tree. A progress
 * pump polls a shared download snapshot and forwards each new one as a message. The command
 * handlers pass license, identity, node-assignment, detector-check and certificate-renewal
 * requests to the service, and most of them are gated by endpoint flags. The configuration sync
 * binds session values into the hosted tree, mirrors node identity and publishes snapshots. It
 * also keeps a configuration state under a lock, which a periodic loop reads to decide whether to
 * refresh the event hub.
 */
using Microsoft.Extensions.Logging;
using Obvilin.BlipData.Common;
using Obvilin.BlipData.ObvilinService.Hoster;
using Obvilin.Service.Shared;
using Obvilin.Service.Shared.BlipData;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;

internal sealed partial class BlipHostController : ConfiguredService
{
	private sealed partial class DownloadProgressPump
	{
		/// <summary>
		/// Polls every two seconds until stopped and sends a progress message only when the current
		/// snapshot differs from the last one sent, which is kept in pendingSettings. Both fields
		/// are read with Volatile.Read so that a value written on another thread is seen.
		/// </summary>
		internal async Task RunAsync()
		{
			while (!stopped)
			{
				DownloadProgressSnapshot current = Volatile.Read(ref currentSettings);
				DownloadProgressSnapshot pending = Volatile.Read(ref pendingSettings);
				if (current != null && current != pending)
				{
					upgradeContext.onMessage(new BlipUpgradeDownloadProgressResponseMessageFromService(upgradeContext.optionName, current.GetBytesReceived(), current.GetTotalBytes(), current.GetState()));
					pendingSettings = current;
				}
				// The fixed delay allows at most one message per two seconds. If the snapshot is
				// replaced three times within that window, only the third is sent and the first
				// two never are.
				await Task.Delay(TimeSpan.FromSeconds(2));
			}
			// After the loop ends, a requested stop gets one last flush, so a snapshot published
			// after the final poll is still reported.
			if (stopRequested)
			{
				DownloadProgressSnapshot current = Volatile.Read(ref currentSettings);
				DownloadProgressSnapshot pending = Volatile.Read(ref pendingSettings);
				if (current != null && current != pending)
				{
					upgradeContext.onMessage(new BlipUpgradeDownloadProgressResponseMessageFromService(upgradeContext.optionName, current.GetBytesReceived(), current.GetTotalBytes(), current.GetState()));
					pendingSettings = current;
				}
			}
		}
	}

	/// <summary>
	/// Each Try method logs, checks its gate, calls ServiceScope.service and returns whether the
	/// request was applied. The public fields must be set before any method is called.
	/// </summary>
	private sealed class NodeCommandHandlers
	{
		public ILogger Logger;
		public ClientStateDatabase Session;
		public OperationsBasicRoot OperationsRoot;
		public ILogger ActionLogger;
		public MessageHandlers ServiceScope;

		/// <summary>
		/// File.Exists is only logged and does not guard the read, so a missing file makes
		/// File.ReadAllBytes throw. If TryParseFile returns null, nothing is applied and no error
		/// is raised. Otherwise the parsed key is applied with its Remember flag.
		/// </summary>
		internal void ImportCertificateFile(ImportFileRequest request)
		{
			Logger.LogInformation(StringTable.GetPropertyName(-1584447588), request.FilePath);
			Logger.LogInformation(StringTable.GetPropertyName(-1584447675), File.Exists(request.FilePath));
			byte[] bytes = File.ReadAllBytes(request.FilePath);
			if (bytes != null)
			{
				Logger.LogInformation(StringTable.GetPropertyName(-1584447703), bytes.Length, BitConverter.ToString(bytes));
				AssociationFileHandler.DataFromFile bundle = AssociationFileHandler.TryParseFile(bytes);
				if (bundle != null)
				{
					AssociationFileHandler.Data info = bundle.Data;
					Logger.LogInformation(StringTable.GetPropertyName(-1584447743), info);
					ServiceScope.service.ApplyLicenseKey(info.AssociationKey, info.Remember);
				}
			}
		}

		/// <summary>
		/// Runs the upgrade-result monitor with the service's cancellation token, so it stops when
		/// the service is cancelled.
		/// </summary>
		internal async Task RunSettingsAsync()
		{
			await MonitorUpgradeResultAsync(Session, OperationsRoot, ServiceScope.cancellation);
		}

		/// <summary>
		/// The reply callback in the tuple is discarded, so the result depends only on whether the
		/// service accepts the assignment.
		/// </summary>
		internal bool TryAcceptNodeAssignment((EndpointDescriptor, string, Action<BlipMessageFromService>) request)
		{
			ActionLogger.LogInformation(StringTable.GetPropertyName(-1584447766));
			var (endpoint, assignment, _) = request;
			if (ServiceScope.service.TryAssignNode(endpoint, assignment))
			{
				ActionLogger.LogInformation(StringTable.GetPropertyName(-1584447757));
				return true;
			}
			ActionLogger.LogInformation(StringTable.GetPropertyName(-1584447783));
			return false;
		}

		/// <summary>
		/// The key is applied only for a hidden or enabled endpoint. Any other endpoint gets false
		/// and the license stays as it was, whatever the forced flag says.
		/// </summary>
		internal bool TryApplyLicenseUpdate((EndpointDescriptor, string, bool) update)
		{
			var (endpoint, license, forced) = update;
			ActionLogger.LogInformation(StringTable.GetPropertyName(-1584447834), license);
			if (endpoint.IsHidden() || endpoint.IsEnabled())
			{
				ActionLogger.LogInformation(StringTable.GetPropertyName(-1584447757));
				ServiceScope.service.ApplyLicenseKey(license, forced);
				return true;
			}
			ActionLogger.LogInformation(StringTable.GetPropertyName(-1584447783));
			return false;
		}

		/// <summary>
		/// Uses the same hidden-or-enabled gate as the license update before the identity is
		/// cleared.
		/// </summary>
		internal bool TryClearIdentity(EndpointDescriptor endpoint)
		{
			ActionLogger.LogInformation(StringTable.GetPropertyName(-1584447852));
			if (endpoint.IsHidden() || endpoint.IsEnabled())
			{
				ActionLogger.LogInformation(StringTable.GetPropertyName(-1584447757));
				ServiceScope.service.ClearIdentity();
				return true;
			}
			ActionLogger.LogInformation(StringTable.GetPropertyName(-1584447783));
			return false;
		}

		/// <summary>
		/// Always returns true, because the check is only scheduled on the runtime host here and is
		/// not run.
		/// </summary>
		internal bool TryResetDetector(EndpointDescriptor endpoint)
		{
			ActionLogger.LogInformation(StringTable.GetPropertyName(-1584447884));
			ServiceScope.service.runtimeHost.ScheduleCheck();
			ActionLogger.LogInformation(StringTable.GetPropertyName(-1584447920));
			return true;
		}

		/// <summary>
		/// Does the same as TryResetDetector but returns no result.
		/// </summary>
		internal void ResetDetector()
		{
			ActionLogger.LogInformation(StringTable.GetPropertyName(-1584447884));
			ServiceScope.service.runtimeHost.ScheduleCheck();
			ActionLogger.LogInformation(StringTable.GetPropertyName(-1584447920));
		}

		/// <summary>
		/// Only a secure endpoint signals renewalTrigger. That signal wakes the 18-hour wait in
		/// RunPeriodicChecksAsync early, so a refresh can run at once.
		/// </summary>
		internal void RenewCertificateIfDue(BlipTriggerCertificateRenewMessageToService message, EndpointDescriptor endpoint, Action<BlipMessageFromService> reply)
		{
			if (endpoint.IsSecure())
			{
				ActionLogger.LogInformation(StringTable.GetPropertyName(-1584447987));
				ServiceScope.service.renewalTrigger.Signal();
				ActionLogger.LogInformation(StringTable.GetPropertyName(-1584451123));
			}
		}
	}

	/// <summary>
	/// Forwards only the first verify response. Responded is set before the callback runs, so later
	/// responses are dropped.
	/// </summary>
	private sealed class SmtpVerifier
	{
		public Action<BlipMessageFromService> Callback;
		public bool Responded;

		internal void OnVerifyResponse(BlipVerifySMTPResponseMessageFromService response)
		{
			if (Responded)
			{
				return;
			}
			Responded = true;
			Callback(response);
		}
	}

	private sealed class AccountOperationsHelper
	{
		public ClientStateDatabase Context;
		public OwnerContext Parent;

		/// <summary>
		/// With Guid? comparison, a null activeInstallId never equals licenseId. So upgrade state
		/// is applied only when the owner's active install is this license.
		/// </summary>
		internal void ApplyMatchedOperation()
		{
			Guid? assignedAccountId = Parent.owner.activeInstallId;
			Guid accountId = Parent.licenseId;
			if (assignedAccountId == accountId)
			{
				Parent.owner.ApplyUpgradeState(Context.GetSession(), Parent.owner.hoster.Basic.Operations, Parent.licenseId);
			}
		}
	}

	/// <summary>
	/// Wraps an Action&lt;CancellationToken&gt; so that a token passed by in reference can be
	/// handed on to it.
	/// </summary>
	public sealed class CancellationTokenCallback
	{
		private Action<CancellationToken> Callback;

		public CancellationTokenCallback(Action<CancellationToken> callback)
		{
			Callback = callback;
		}

		public void InvokeCallback(in CancellationToken token)
		{
			Callback(token);
		}
	}

	/// <summary>
	/// SyncLock guards CurrentState, which is written by SetConfigurationState and read by
	/// RunPeriodicChecksAsync on another path.
	/// </summary>
	private sealed class HostedConfigurationSync
	{
		public ILogger<BlipHostController> HostLogger;
		public DetectorEngine Detector;
		public BlipHostController Host;
		public ILogger InfoLogger;
		public Obvilin.BlipData.ObvilinService.Hoster.Root HostRoot;
		public ConfigurationProvider Provider;
		public ILogger<BlipHostController> SnapshotLogger;
		public BlipDataHost DataHost;
		public NodeIdentityBasicRoot NodeIdentityRoot;
		public LicenseBasicRoot LicenseRoot;
		public NodeEnvironmentBasicRoot EnvironmentRoot;
		public object SyncLock;
		public ConfigurationState CurrentState;
		public Action<string> LocalNetworkAction;

		internal void LogFailure((int, string) failure)
		{
			HostLogger.LogError(StringTable.GetPropertyName(-1584448853), failure.Item1, failure.Item2);
		}

		internal void StopDetector()
		{
			Detector.Stop();
		}

		internal void OnEngineStartRequested()
		{
			HostLogger.LogInformation(StringTable.GetPropertyName(-1584448876));
			Host.StopCore();
		}

		/// <summary>
		/// GetState is read only after LoadAsync completes, so the state applied to the host is the
		/// freshly loaded one.
		/// </summary>
		internal async Task LoadConfigurationAsync()
		{
			await Host.geoIpDatabase.LoadAsync(Host.settingsStore);
			Host.ApplyLoadedState(Host.geoIpDatabase.GetState());
		}

		internal void LogMessage(string message)
		{
			InfoLogger.LogInformation(message);
		}

		internal void UpdateGeoIpDatabaseStatus()
		{
			GeoIPDatabaseStatusStatusRoot status = HostRoot.Status.GeoIPDatabaseStatus;
			status.DatabaseType.Update(Host.geoIpDatabase.GetDatabaseType());
			status.DatabaseVersion.Update(Host.geoIpDatabase.GetDatabaseVersion());
		}

		/// <summary>
		/// Refreshes both GeoIP status fields whatever the flag value is.
		/// </summary>
		internal void OnStatusChanged(bool changed)
		{
			UpdateGeoIpDatabaseStatus();
		}

		/// <summary>
		/// With a null database nothing is bound. Otherwise each session value is forwarded to its
		/// matching node in the hosted tree.
		/// </summary>
		internal void BindHostedValues(ClientStateDatabase database)
		{
			if (database == null)
			{
				return;
			}
			UpdateForwarding.Bind<string, BlipHostedValue<string>>(database.GetSession().BlockingProvider, HostRoot.Configuration.Settings.BlockingProvider, null);
			UpdateForwarding.Bind<string, BlipHostedValue<string>>(database.GetSession().ActiveBlockingProvider, HostRoot.Basic.Operations.ActiveBlockingProvider, null);
			UpdateForwarding.Bind<DateTime?, BlipHostedValue<DateTime?>>(database.GetSession().LatestGeoIpUpdateCheck, HostRoot.Status.GeoIPDatabaseStatus.LatestUpdateCheck, null);
			// The ??= caches the method-group delegate, so later calls subscribe with the same
			// delegate instance.
			database.GetSession().LocalNetwork.Subscribe(LocalNetworkAction ?? (LocalNetworkAction = ApplyLocalNetwork));
			UpdateForwarding.Bind<string, BlipHostedValue<string>>(database.GetSession().Nickname, HostRoot.Basic.NodeIdentityExtraInformation.Nickname, null);
			UpdateForwarding.Bind<string, BlipHostedValue<string>>(database.GetSession().Color, HostRoot.Basic.NodeIdentityExtraInformation.Color, null);
			UpdateForwarding.Bind<string, BlipHostedValue<string>>(database.GetSession().Notes, HostRoot.Basic.NodeIdentityExtraInformation.Notes, null);
		}

		internal void ApplyLocalNetwork(string localNetwork)
		{
			string validated = TextValidator.TrimIfValid(localNetwork);
			HostRoot.Configuration.Settings.LocalNetwork.Update(new Obvilin.BlipData.Common.LocalNetwork(validated));
		}

		/// <summary>
		/// Nothing is written to the provider when the database is null or when
		/// FeatureFlags.IsReadOnly is set.
		/// </summary>
		internal void ApplyConfiguration(BlockDatabase database)
		{
			if (database == null)
			{
				return;
			}
			if (!FeatureFlags.IsReadOnly)
			{
				database.ApplyTo(Provider);
			}
		}

		/// <summary>
		/// Runs in two timed phases. The incremental change is pushed to subscribers only when it
		/// is non-null, while the full snapshot from the dispatcher is always stored.
		/// </summary>
		internal void PublishSnapshots(Unit tick)
		{
			SnapshotLogger.LogDebug(StringTable.GetPropertyName(-1584448901));
			ElapsedTimer changeTimer = ElapsedTimer.StartNew();
			BlipDataIncrementalUpdates changes = DataHost.GenerateSnapshotChange();
			SnapshotLogger.LogInformation(StringTable.GetPropertyName(-1584448974), changeTimer.Elapsed());
			if (changes != null)
			{
				Host.incrementalUpdates.OnNext(changes);
			}
			ElapsedTimer snapshotTimer = ElapsedTimer.StartNew();
			BlipDataSnapshots snapshots = DataHost.GetSnapshotFromDispatcher();
			SnapshotLogger.LogInformation(StringTable.GetPropertyName(-1584448028), snapshotTimer.Elapsed());
			Host.snapshots.Update(snapshots);
		}

		/// <summary>
		/// Logs the current EngineStarted value from the hosted tree, not the value it is given.
		/// </summary>
		internal void LogEngineStarted(int value)
		{
			bool? engineStarted = Host.hoster.Basic.Operations.EngineStarted.Value;
			HostLogger.LogInformation(StringTable.GetPropertyName(-1584448060), engineStarted);
		}

		internal void HandleSessionChanged(ClientStateDatabase database)
		{
			if (database != null)
			{
				Host.AttachSession(database);
			}
		}

		internal void ForwardEvent(EventHub.HubEventArgs args)
		{
			Host.eventHub.Publish(args);
		}

		/// <summary>
		/// Uses only the snapshot from the tuple. The trace entry records whether a record was
		/// built, and the record is returned even when it is null.
		/// </summary>
		internal TraceRecord CreateSessionRecord((ReportSnapshot, long) entry)
		{
			ReportSnapshot snapshot = entry.Item1;
			TraceRecord record = TraceRecord.Create(snapshot);
			HostLogger.LogTrace(StringTable.GetPropertyName(-1584448089), DateTime.UtcNow, ObjectDumper.DumpToString(snapshot), record != null);
			return record;
		}

		/// <summary>
		/// A null list clears all entries. Otherwise the contents are replaced, keyed by detector
		/// key, and ToDictionary throws if two infos share a key.
		/// </summary>
		internal void ApplyDetectorInfos(IReadOnlyList<DetectorInfo> detectorInfos)
		{
			if (detectorInfos == null)
			{
				Host.hoster.Configuration.Settings.DetectorInfos.Clear();
				return;
			}
			Host.hoster.Configuration.Settings.DetectorInfos.ReplaceEntireContents(detectorInfos.ToDictionary(DetectorMappings.ObservationProjector.GetDetectorKey));
		}

		/// <summary>
		/// A null session resets node ID, certificates, account ID and environment fields to null
		/// or the placeholder text, then returns.
		/// </summary>
		internal void ApplyNodeIdentity(ClientSession session)
		{
			if (session == null)
			{
				NodeIdentityRoot.NodeID.Update(null);
				Host.statusProperties.GetNodeId().SetValue(StringTable.GetPropertyName(-1584573042));
				NodeIdentityRoot.IdentityCertificates.Update(null);
				Host.statusProperties.GetCertificate().SetValue(StringTable.GetPropertyName(-1584573042));
				Host.accountProperties.GetAccountId().SetValue(StringTable.GetPropertyName(-1584573042));
				LicenseRoot.AccountID.Update(null);
				EnvironmentRoot.EffectiveAccountWideName.Update(null);
				EnvironmentRoot.LicenseGroupID.Update(null);
				EnvironmentRoot.ConnectedTags.Clear();
				return;
			}
			NodeIdentityRoot.NodeID.Update(session.GetId());
			Host.statusProperties.GetNodeId().SetValue(session.GetId().ToString());
			X509Certificate2 certificate = session.GetCurrentState()?.GetCertificate();
			// With no certificate, the hosted certificates are cleared and the status shows a
			// separate placeholder.
			if (certificate == null)
			{
				NodeIdentityRoot.IdentityCertificates.Update(null);
				Host.statusProperties.GetCertificate().SetValue(StringTable.GetPropertyName(-1584448152));
			}
			else
			{
				// When the certificate has no chain, IdentityCertificates and EnvironmentID keep
				// their earlier values. A chain needs at least two entries, the environment
				// certificate at index 0 and the root at index 1.
				if (session.GetCurrentState()?.GetCertificateChain() != null)
				{
					X509Certificate2 environmentCertificate = session.GetCurrentState().GetCertificateChain()[0];
					X509Certificate2 rootCertificate = session.GetCurrentState().GetCertificateChain()[1];
					NodeIdentityRoot.IdentityCertificates.Update(new IdentityCertificates(
						new CertificateInfo(certificate.GetPublicKey(), certificate.Thumbprint),
						new CertificateInfo(environmentCertificate.GetPublicKey(), environmentCertificate.Thumbprint),
						new CertificateInfo(rootCertificate.GetPublicKey(), rootCertificate.Thumbprint)));
					NodeIdentityRoot.EnvironmentID.Update(session.GetCurrentState().GetCertificateGuid());
				}
				// The status text joins the public key string and the thumbprint with separators
				// from the string table.
				Host.statusProperties.GetCertificate().SetValue(string.Concat(certificate.GetPublicKeyString(), StringTable.GetPropertyName(-1584448130), certificate.Thumbprint, StringTable.GetPropertyName(-1584575277)));
			}
			// A missing paired ID sets AccountID to null and the status to the placeholder text.
			LicenseRoot.AccountID.Update(session.GetPairedId());
			if (session.GetPairedId().HasValue)
			{
				Host.accountProperties.GetAccountId().SetValue(session.GetPairedId().Value.ToString());
			}
			else
			{
				Host.accountProperties.GetAccountId().SetValue(StringTable.GetPropertyName(-1584573042));
			}
			// Without a policy, the environment fields are cleared. With one, they are copied, and
			// a duplicate tag ID makes ToDictionary throw.
			AccessPolicy policy = session.GetPolicy();
			if (policy != null)
			{
				EnvironmentRoot.EffectiveAccountWideName.Update(policy.AccountWideName);
				EnvironmentRoot.LicenseGroupID.Update(policy.LicenseGroupId);
				EnvironmentRoot.ConnectedTags.ReplaceEntireContents(policy.ConnectedTags.ToDictionary(DetectorMappings.ObservationProjector.GetTagId, DetectorMappings.ObservationProjector.ToConnectedTag));
				return;
			}
			EnvironmentRoot.EffectiveAccountWideName.Update(null);
			EnvironmentRoot.LicenseGroupID.Update(null);
			EnvironmentRoot.ConnectedTags.Clear();
		}

		internal void SetConfigurationState(ConfigurationState state)
		{
			// RefreshAsync is not awaited here, so the new state is stored before that refresh
			// finishes.
			if (state == ConfigurationState.Unconfigured)
			{
				Host.eventHub.RefreshAsync();
			}
			lock (SyncLock)
			{
				CurrentState = state;
			}
		}

		/// <summary>
		/// The loop has no exit. Each pass waits up to 18 hours, or less if RenewCertificateIfDue
		/// signals renewalTrigger. It then reads the state under the lock and refreshes only when
		/// an account or a node identity exists.
		/// </summary>
		internal async Task RunPeriodicChecksAsync()
		{
			while (true)
			{
				Host.periodicLogger.LogInformation(StringTable.GetPropertyName(-1584448647));
				await Host.renewalTrigger.WaitAsync(TimeSpan.FromHours(18));
				Host.periodicLogger.LogInformation(StringTable.GetPropertyName(-1584448730));
				ConfigurationState state;
				lock (SyncLock)
				{
					state = CurrentState;
				}
				Host.periodicLogger.LogInformation(StringTable.GetPropertyName(-1584448775), state);
				if (state == ConfigurationState.HasAccount || state == ConfigurationState.HasNodeIdentity)
				{
					Host.periodicLogger.LogInformation(StringTable.GetPropertyName(-1584448825));
					await Host.eventHub.RefreshAsync();
				}
			}
		}
	}
}
