/*
 * Routes control and configuration messages sent to the host controller. Most MessageHandlers
 * methods first check the sender's EndpointDescriptor, then pass the message on to the detector
 * session, its IP list manager, the rule engine's current database or a service-level action. If
 * the check fails or the target is null, the message is dropped and no reply is sent. Replies,
 * where there are any, go through the Action<BlipMessageFromService> callback passed in, sometimes
 * by way of a small helper object that holds the callback and a replied flag. The rest are
 * background services for the SMTP report sender and relay links, awaiters that finish a
 * TaskCompletionSource, async state machines for upgrade checks, and a pump that records how a
 * version upgrade ended.
 */
using System;
using System.Net;
using System.Net.WebSockets;
using System.Threading;
using System.Threading.Tasks;
using Obvilin.BlipData.ObvilinService.Hoster;
using Obvilin.Common;
using Obvilin.BlipData.Common;
using Obvilin.Service.Shared;
using Microsoft.Extensions.Logging;
using Obvilin.Service.Shared.BlipData;
using System.Reactive.Linq;
using Microsoft.Extensions.Hosting;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;
using System.Collections.Immutable;
using System.Diagnostics;
using System.IO.MemoryMappedFiles;
using System.Linq.Expressions;
using System.Reactive.Disposables;
using System.Threading.Channels;
using Obvilin.UpdateCommon;


internal sealed partial class BlipHostController : ConfiguredService
{
	public sealed partial class ReportSettingsWatcher : ServiceBase
	{
		/// <summary>
		/// Builds the SMTP report sender, publishes it, starts its send loop and applies mail
		/// settings once the first non-null database arrives. When the token is cancelled, the
		/// published sender is cleared to null.
		/// </summary>
		protected override void RunStartup(in CancellationToken a)
		{
			// The token is copied into a local because an in parameter cannot be captured by the
			// lambda below.
			CancellationToken cancellation = a;
			this.logger.LogInformation("Mail sender background service started.");
			SmtpReportSender b = new SmtpReportSender(this.notifierLogger, this.smtpSettings, this.recipients);
			// The sender is published before its loop starts, so subscribers to MailReporters see
			// it while the settings are still unapplied.
			this.mailReporter.Update(b);
			b.StartSendLoop(a);
			((IObservable<ClientStateDatabase>)this.configSource).AsObservable().FirstOrDefaultAsync(
				(database) => database != null).Subscribe(delegate (ClientStateDatabase database)
				{
					// Cancellation may happen before the database arrives, and in that case the
					// settings are not applied to a sender that is shutting down.
					if (cancellation.IsCancellationRequested)
					{
						return;
					}
					b.ApplySettings(database);
				});
			// On cancellation, observers receive null in place of the sender.
			a.Register(delegate
			{
				this.mailReporter.Update(null);
			});
		}
				
		/// <summary>
		/// Observable view of the current report sender; it holds null before startup and after
		/// cancellation.
		/// </summary>
		public StateObservable<SmtpReportSender> MailReporters
		{
			get
			{
				return this.mailReporter.AsObservable();
			}
		}
		
		/// <summary>
		/// Logs the end message when the service stops.
		/// </summary>
		protected override void LogStartup()
		{
			this.logger.LogInformation("Mail sender background service ended.");
		}
		
		/// <summary>
		/// Logs the reason the service is ending, passed in as a.
		/// </summary>
		protected override void LogMessage(string a)
		{
			this.logger.LogInformation("Mail sender background service ending by \"{Reason}\"...", a);
		}
	}

	/// <summary>
	/// One-shot bridge that completes a TaskCompletionSource from the first PeerListMessage it is
	/// given.
	/// </summary>
	private sealed class PendingResponseAwaiter
	{
		/// <summary>
		/// Must be assigned before SetResponse is called; SetResponse dereferences it without a
		/// null check.
		/// </summary>
		public TaskCompletionSource<PeerListMessage> completion;
		public PendingResponseAwaiter()
		{
		}
		
		/// <summary>
		/// Any message type other than PeerListMessage is ignored. TrySetResult makes a second
		/// PeerListMessage a no-op rather than an exception.
		/// </summary>
		internal void SetResponse(ObjectBase a)
		{
			PeerListMessage b = a as PeerListMessage;
			if (b != null)
			{
				this.completion.TrySetResult(b);
				return;
			}
		}
	}

	/// <summary>
	/// Holds one handler method per incoming message type. The service and cancellation fields must
	/// be set before any handler runs.
	/// </summary>
	private sealed class MessageHandlers
	{
		public BlipHostController service;
		public CancellationToken cancellation;
		public MessageHandlers()
		{
		}
		
		/// <summary>
		/// Records how the last upgrade ended, with a true meaning failure. For example, a = false
		/// stores {"UpgradeResult":"success"} and the current UTC time, then publishes a
		/// PreviousUpgradeResult that reads those values back from the session. Nothing happens if
		/// there is no current database.
		/// </summary>
		internal void RecordPreviousUpgrade(bool a)
		{
			ClientStateDatabase b = this.service.ruleEngine.CurrentDatabase.Value();
			if (b != null)
			{
				// The started-upgrade option is reset first, so the upgrade is no longer reported
				// as in progress once its result is recorded.
				this.service.hoster.Basic.Operations.StartedUpgradeOption.Update(Obvilin.BlipData.Common.StartedUpgradeOption.CreateBlankSlate());
				b.GetSession().SetTextSetting45(a ? "{\"UpgradeResult\":\"failure\"}" : "{\"UpgradeResult\":\"success\"}");
				b.GetSession().SetDateSetting46(new DateTime?(DateTime.UtcNow));
				Guid? c;
				Guid d;
				Guid? k;
				// If text setting 41 is not a valid Guid, the result carries a null Guid rather
				// than failing.
				if (!Guid.TryParse(b.GetSession().GetTextSetting41(), out d))
				{
					Guid? e;
					e = null;
					k = e;
				}
				else
				{
					k = new Guid?(d);
				}
				c = k;
				// The date and text are read back from the session rather than taken from the
				// locals. The published result therefore matches what the session stores.
				this.service.hoster.Basic.Operations.PreviousUpgradeResult.Update(new PreviousUpgradeResult(b.GetSession().GetTextSetting40(), c, b.GetSession().GetDateSetting46(), b.GetSession().GetTextSetting45()));
			}
		}
		
		/// <summary>
		/// Returns true only when the descriptor is enabled and a restart was requested; otherwise
		/// it returns false and does nothing.
		/// </summary>
		internal bool RequestRestart(EndpointDescriptor a)
		{
			if (a.IsEnabled())
			{
				this.service.RestartService();
				return true;
			}
			return false;
		}
		
		/// <summary>
		/// Adds an entry only when the descriptor is secure, a session with IP lists exists and the
		/// IP text parses as a range. Any failure along that chain skips the add without a reply.
		/// </summary>
		internal void AddToIpList(BlipAddToIPListMessageToService a, EndpointDescriptor b)
		{
			if (b.IsSecure())
			{
				IpListManager? c = this.service.detectorHost.Session?.GetIpLists();
				if (c != null)
				{
					IPRange? e = IPRange.ParseOrNull(a.IP);
					if (e != null)
					{
						c.AddEntry(a.ListID, a.EntryID, e, a.Description, a.CountryCode);
					}
				}
			}
		}
		
		/// <summary>
		/// The upgrader object is built before the enabled check, but it runs only if the check
		/// passes.
		/// </summary>
		internal void PrepareSpecificVersionUpgrade(BlipPrepareSpecificVersionUpgradeMessageToService a, EndpointDescriptor b, Action<BlipMessageFromService> c)
		{
			SpecificVersionUpgrader e = new SpecificVersionUpgrader();
			e.Client = this;
			e.Request = a;
			e.Reply = c;
			if (b.IsEnabled())
			{
				// UpgradeAsync runs on the thread pool and its task is not kept, so this handler
				// returns at once; any replies come through c from the upgrader.
				Task.Run(delegate
				{
					return e.UpgradeAsync();
				});
			}
		}
		
		internal void StartVersionUpgradePreflight(BlipStartVersionUpgradePreflightMessageToService a, EndpointDescriptor b, Action<BlipMessageFromService> c)
		{
			if (b.IsEnabled())
			{
				// The reply callback c is passed on so the preflight can answer later.
				this.service.StartUpgradePreflight(a.ReleaseID, a.UpgradeID, c);
			}
		}
		
		internal void FinishVersionUpgradePreflight(BlipFinishVersionUpgradePreflightMessageToService a, EndpointDescriptor b)
		{
			if (b.IsEnabled())
			{
				this.service.FinishUpgradePreflight(a.ReleaseID, a.SyncToken);
			}
		}
		
		internal void PokeHealthCheck(BlipPokeHealthCheckMessageToService a, EndpointDescriptor b)
		{
			if (b.IsEnabled())
			{
				this.service.healthCheck.Poke();
			}
		}
		
		internal void TriggerUpdateCheck(BlipTriggerUpdateCheckMessageToService a, EndpointDescriptor b)
		{
			if (b.IsEnabled())
			{
				this.service.updateCheckTrigger.Signal();
			}
		}
		
		/// <summary>
		/// Runs only if the descriptor is secure, a session exists and the DistributedBlocks
		/// feature flag is on.
		/// </summary>
		internal void UpdateDistributedBlockSettings(BlipUpdateDistributedBlockSettingsMessageToService a, EndpointDescriptor b)
		{
			if (b.IsSecure())
			{
				BlockingSettingsService? c = this.service.detectorHost.Session;
				if (c != null && FeatureFlags.DistributedBlocks)
				{
					c.UpdateDistributedBlockSettings(a);
				}
			}
		}
		
		/// <summary>
		/// Needs both a session and the SharedBlocks flag. The two forgive handlers below use the
		/// same gate.
		/// </summary>
		internal void UpdateSharedBlockSettings(BlipUpdateSharedBlockSettingsMessageToService a, EndpointDescriptor b)
		{
			if (b.IsSecure())
			{
				BlockingSettingsService? c = this.service.detectorHost.Session;
				if (c != null && FeatureFlags.SharedBlocks)
				{
					c.UpdateSharedBlockSettings(a);
				}
			}
		}
		
		internal void ForgiveSharedBlockGlobally(BlipForgiveSharedBlockGloballyMessageToService a, EndpointDescriptor b)
		{
			if (b.IsSecure())
			{
				BlockingSettingsService? c = this.service.detectorHost.Session;
				if (c != null && FeatureFlags.SharedBlocks)
				{
					c.ForgiveSharedBlockGlobally(a);
				}
			}
		}
		
		internal void ForgiveSharedBlockLocallyOnly(BlipForgiveSharedBlockLocallyOnlyMessageToService a, EndpointDescriptor b)
		{
			if (b.IsSecure())
			{
				BlockingSettingsService? c = this.service.detectorHost.Session;
				if (c != null && FeatureFlags.SharedBlocks)
				{
					c.ForgiveSharedBlockLocallyOnly(a);
				}
			}
		}
		
		internal void UpdateNodeIdentityExtraInfo(BlipUpdateNodeIdentityExtraInformationMessageToService a, EndpointDescriptor b)
		{
			if (b.IsSecure())
			{
				BlockingSettingsService? c = this.service.detectorHost.Session;
				if (c != null)
				{
					c.UpdateNodeIdentityExtraInfo(a);
				}
			}
		}
		
		internal void UpdateAccountIpListOptions(BlipUpdateAccountIPListOptMessageToService a, EndpointDescriptor b)
		{
			if (b.IsSecure())
			{
				BlockingSettingsService? c = this.service.detectorHost.Session;
				if (c != null)
				{
					c.UpdateAccountIpListOptions(a);
				}
			}
		}
		
		internal void RemoveFromIpList(BlipRemoveFromIPListMessageToService a, EndpointDescriptor b)
		{
			if (b.IsSecure())
			{
				IpListManager? c = this.service.detectorHost.Session?.GetIpLists();
				if (c != null)
				{
					c.RemoveEntries(a.ListID, a.EntryIDs);
				}
			}
		}
		
		internal void EditIpListEntry(BlipEditIPListEntryMessageToService a, EndpointDescriptor b)
		{
			if (b.IsSecure())
			{
				IpListManager? c = this.service.detectorHost.Session?.GetIpLists();
				if (c != null)
				{
					c.ClearEntries(a.ListID, a.EntryIDs, a.NewDescription);
				}
			}
		}
		
		/// <summary>
		/// Maps the message list type to a GeoIPMode. An unrecognised type gives null, and then no
		/// list is created.
		/// </summary>
		internal void AddIpList(BlipAddIPListMessageToService a, EndpointDescriptor b)
		{
			if (b.IsSecure())
			{
				GeoIPMode? c;
				switch (a.ListType)
				{
					case BlipIPListType.Blocklist:
						c = GeoIPMode.Blocklist;
						break;
					case BlipIPListType.Safelist:
						c = GeoIPMode.Safelist;
						break;
					case BlipIPListType.GeoIPOverrideList:
						c = new GeoIPMode?(GeoIPMode.GeoIPOverrideList);
						break;
					default:
						GeoIPMode? d;
						d = null;
						c = d;
						break;
				}
				
				GeoIPMode? e = c;
				IpListManager? f = this.service.detectorHost.Session?.GetIpLists();
				// Names starting with "__PACKED_" are refused here, and RenameIpList refuses them
				// too, so no such name can be set through these messages.
				if (f != null && e != null && (!a.ListName.StartsWith("__PACKED_")))
				{
					// e is known to be non-null at this point, so GetValueOrDefault returns the
					// mapped mode.
					GeoIPMode g = e.GetValueOrDefault();
					f.AddList(a.ListID, g, a.ListName);
				}
			}
		}
		
		internal void RenameIpList(BlipRenameIPListMessageToService a, EndpointDescriptor b)
		{
			if (b.IsSecure())
			{
				IpListManager? c = this.service.detectorHost.Session?.GetIpLists();
				if (c != null && !a.NewName.StartsWith("__PACKED_"))
				{
					c.RenameList(a.ListID, a.NewName, false);
				}
			}
		}
		
		internal void DeleteIpList(BlipDeleteIPListMessageToService a, EndpointDescriptor b)
		{
			if (b.IsSecure())
			{
				IpListManager? c = this.service.detectorHost.Session?.GetIpLists();
				if (c != null)
				{
					c.DeleteList(a.ListID);
				}
			}
		}
		
		/// <summary>
		/// Writes the account ID and license key straight into the current database session, not
		/// through the detector session.
		/// </summary>
		internal void ChangeMaxMindSettings(BlipChangeMaxMindSettingsMessageToService a, EndpointDescriptor b)
		{
			if (b.IsSecure())
			{
				ClientStateDatabase? c = this.service.ruleEngine.CurrentDatabase.Value();
				if (c != null)
				{
					c.GetSession().SetMaxMindAccountId(a.AccountID);
					c.GetSession().SetMaxMindLicenseKey(a.LicenseKey);
				}
			}
		}
		
		internal void ChangeBlockingProviderSettings(BlipChangeSetBlockingProviderSettingsMessageToService a, EndpointDescriptor b)
		{
			if (b.IsSecure())
			{
				BlockingSettingsService? c = this.service.detectorHost.Session;
				if (c != null)
				{
					c.ChangeBlockingProviderSettings(a);
				}
			}
		}
		
		internal void SetRule(BlipSetRuleMessageToService a, EndpointDescriptor b)
		{
			if (b.IsSecure())
			{
				BlockingSettingsService? c = this.service.detectorHost.Session;
				if (c != null)
				{
					c.SetRule(a);
				}
			}
		}
		
		internal void DeleteRule(BlipDeleteRuleMessageToService a, EndpointDescriptor b)
		{
			if (b.IsSecure())
			{
				BlockingSettingsService? c = this.service.detectorHost.Session;
				if (c != null)
				{
					c.DeleteRule(a);
				}
			}
		}
		
		internal void SwapRules(BlipSwapRulesMessageToService a, EndpointDescriptor b)
		{
			if (b.IsSecure())
			{
				BlockingSettingsService? c = this.service.detectorHost.Session;
				if (c != null)
				{
					c.SwapRules(a);
				}
			}
		}
		
		internal void AddRuleGroup(BlipAddRuleGroupMessageToService a, EndpointDescriptor b)
		{
			if (b.IsSecure())
			{
				BlockingSettingsService? c = this.service.detectorHost.Session;
				if (c != null)
				{
					c.AddRuleGroup(a);
				}
			}
		}
		
		internal void SwapRuleGroups(BlipSwapRuleGroupsMessageToService a, EndpointDescriptor b)
		{
			if (b.IsSecure())
			{
				BlockingSettingsService? c = this.service.detectorHost.Session;
				if (c != null)
				{
					c.SwapRuleGroups(a);
				}
			}
		}
		
		internal void RenameRuleGroup(BlipRenameRuleGroupMessageToService a, EndpointDescriptor b)
		{
			if (b.IsSecure())
			{
				BlockingSettingsService? c = this.service.detectorHost.Session;
				if (c != null)
				{
					c.RenameRuleGroup(a);
				}
			}
		}
		
		internal void MoveRule(BlipMoveRuleMessageToService a, EndpointDescriptor b)
		{
			if (b.IsSecure())
			{
				BlockingSettingsService? c = this.service.detectorHost.Session;
				if (c != null)
				{
					c.MoveRule(a);
				}
			}
		}
		
		internal void MoveRuleGroup(BlipMoveRuleGroupMessageToService a, EndpointDescriptor b)
		{
			if (b.IsSecure())
			{
				BlockingSettingsService? c = this.service.detectorHost.Session;
				if (c != null)
				{
					c.MoveRuleGroup(a);
				}
			}
		}
		
		internal void DeleteRuleGroup(BlipDeleteRuleGroupMessageToService a, EndpointDescriptor b)
		{
			if (b.IsSecure())
			{
				BlockingSettingsService? c = this.service.detectorHost.Session;
				if (c != null)
				{
					c.DeleteRuleGroup(a);
				}
			}
		}
		
		/// <summary>
		/// Resets the relay link coordinator whenever one exists. Links is null-checked because the
		/// handler may not have a coordinator.
		/// </summary>
		internal void MeasureRelayRtt(BlipMeasureRelayRTTMessageToService a, EndpointDescriptor b)
		{
			RefreshCoordinator<ClientSession, CertificateKeyProvider>? c = this.service.relayLinkHandler.Links;
			if (c != null)
			{
				c.Reset();
			}
		}
		
		/// <summary>
		/// Uses the enabled check rather than the secure check, and passes on only the
		/// AllowLoopbackWhenAccountAssociated flag.
		/// </summary>
		internal void ChangeAllowLoopback(BlipChangeAllowLoopbackMessageToService a, EndpointDescriptor b)
		{
			if (b.IsEnabled())
			{
				BlockingSettingsService? c = this.service.detectorHost.Session;
				if (c != null)
				{
					c.ChangeAllowLoopback(a.AllowLoopbackWhenAccountAssociated);
				}
			}
		}
		
		/// <summary>
		/// Pardons only when the text parses as a single IP address; if it does not parse, nothing
		/// happens and there is no reply.
		/// </summary>
		internal void PardonIpAddress(BlipPardonIPAddressMessageToService a, EndpointDescriptor b)
		{
			if (b.IsSecure())
			{
				BlockingSettingsService? c = this.service.detectorHost.Session;
				if (c != null)
				{
					IPAddress? e = IpAddressConverter2.ParseAddress(a.IPAddress);
					if (e != null)
					{
						c.PardonIpAddress(e, a.Description);
					}
				}
			}
		}
		
		internal void ChangeGlobalBlockListSettings(BlipChangeGlobalBlockListSettingsMessageToService a, EndpointDescriptor b)
		{
			if (b.IsSecure())
			{
				BlockingSettingsService? c = this.service.detectorHost.Session;
				if (c != null)
				{
					c.ChangeGlobalBlockListSettings(a);
				}
			}
		}
		
		/// <summary>
		/// Answers through c with the same QueryID. A null query result still gets a reply, with an
		/// empty observation array, so the requester is not left waiting.
		/// </summary>
		internal void QueryObservations(BlipQueryObservationsMessageToService a, EndpointDescriptor b, Action<BlipMessageFromService> c)
		{
			if (b.IsCached())
			{
				BlockingSettingsService? e = this.service.detectorHost.Session;
				if (e != null)
				{
					ImmutableList<ValueTuple<long, BlipObservationRecord>>? f = e.QueryObservations(a);
					if (f == null)
					{
						c.Invoke(new BlipQueriedObservationListFromService(Array.Empty<BlipObservation>(), a.QueryID));
					}
					else
					{
						// Each tuple in the list is projected to a BlipObservation, in the order
						// the session returned them.
						c.Invoke(new BlipQueriedObservationListFromService(f.Select((observation) => DetectorMappings.ObservationProjector.ToBlipObservation(observation)).ToArray(), a.QueryID));
					}
				}
			}
		}
		
		internal void SimulateUnlicensed(BlipSimulateUnlicensedMessageToService a, EndpointDescriptor b, Action<BlipMessageFromService> c)
		{
			if (b.IsCached())
			{
				// Resets the runtime host's license state; the message contents and c are not
				// used.
				this.service.runtimeHost.ResetLicenseState();
			}
		}
		
		internal void SetRdpDetectorSettings(BlipSetRDPDetectorSettingsMessageToService a, EndpointDescriptor b, Action<BlipMessageFromService> c)
		{
			if (b.IsSecure())
			{
				BlockingSettingsService? e = this.service.detectorHost.Session;
				if (e != null)
				{
					e.SetRdpDetectorSettings(a);
				}
			}
		}
		
		internal void SetSmtpSettings(BlipSetSMTPSettingsMessageToService a, EndpointDescriptor b, Action<BlipMessageFromService> c, MessageContext e)
		{
			if (b.IsSecure())
			{
				BlockingSettingsService? f = this.service.detectorHost.Session;
				if (f != null)
				{
					f.SetSmtpSettings(a);
				}
			}
		}
		
		/// <summary>
		/// The verifier wraps c, and its Responded flag is cleared just before its OnVerifyResponse
		/// method is handed to the session.
		/// </summary>
		internal void VerifySmtpSettings(BlipVerifySMTPSettingsMessageToService a, EndpointDescriptor b, Action<BlipMessageFromService> c, MessageContext e)
		{
			SmtpVerifier f = new SmtpVerifier();
			f.Callback = c;
			if (b.IsSecure())
			{
				BlockingSettingsService? g = this.service.detectorHost.Session;
				if (g != null)
				{
					f.Responded = false;
					g.VerifySmtpSettings(a, f.OnVerifyResponse);
				}
			}
		}
		
		internal void SendTestMail(BlipSendTestMailMessageToService a, EndpointDescriptor b, Action<BlipMessageFromService> c, MessageContext e)
		{
			if (b.IsSecure())
			{
				BlockingSettingsService? f = this.service.detectorHost.Session;
				if (f != null)
				{
					f.SendTestMail(a.EmailAddress, a.Which);
				}
			}
		}
		
		internal void SetReportRecipients(BlipSetReportRecipientsMessageToService a, EndpointDescriptor b, Action<BlipMessageFromService> c, MessageContext e)
		{
			if (b.IsSecure())
			{
				BlockingSettingsService? f = this.service.detectorHost.Session;
				if (f != null)
				{
					f.SetReportRecipients(a);
				}
			}
		}
		
		/// <summary>
		/// Works like VerifySmtpSettings: the forwarder holds c, and its Forwarded flag is cleared
		/// before Forward is passed to the session.
		/// </summary>
		internal void SendReportNow(BlipSendReportNowMessageToService a, EndpointDescriptor b, Action<BlipMessageFromService> c, MessageContext e)
		{
			ReportForwarder f = new ReportForwarder();
			f.Handler = c;
			if (b.IsSecure())
			{
				BlockingSettingsService? g = this.service.detectorHost.Session;
				if (g != null)
				{
					f.Forwarded = false;
					g.SendReportNow(a, f.Forward);
				}
			}
		}
		
		/// <summary>
		/// The forwarder passes on only the first response to c. It is armed only when the
		/// descriptor passes the cached check and a session exists.
		/// </summary>
		internal void LookupIpActivityInfo(BlipLookupIPActivityInfoMessageToService a, EndpointDescriptor b, Action<BlipMessageFromService> c, MessageContext e)
		{
			SingleResponseForwarder f = new SingleResponseForwarder();
			f.reply = c;
			if (b.IsCached())
			{
				BlockingSettingsService? g = this.service.detectorHost.Session;
				if (g != null)
				{
					f.replied = false;
					g.LookupIpActivityInfo(a, f.OnResponse);
				}
			}
		}
		
		/// <summary>
		/// The responder holds c, and Replied is cleared before OnResponse is passed to the
		/// session's access report query.
		/// </summary>
		internal void AccessReportQuery(BlipAccessReportQueryMessageToService a, EndpointDescriptor b, Action<BlipMessageFromService> c, MessageContext e)
		{
			AccessReportResponder f = new AccessReportResponder();
			f.Reply = c;
			if (b.IsCached())
			{
				BlockingSettingsService? g = this.service.detectorHost.Session;
				if (g != null)
				{
					f.Replied = false;
					g.AccessReportQuery(a, f.OnResponse);
				}
			}
		}
	}
	
	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto)]
	private partial struct FailureReportStateMachine : System.Runtime.CompilerServices.IAsyncStateMachine
	{
		/// <summary>
		/// Standard async state field; -2 marks a finished machine.
		/// </summary>
		public int state;
		
		/// <summary>
		/// Builds the task that returns a FailureCode.
		/// </summary>
		public System.Runtime.CompilerServices.AsyncTaskMethodBuilder<UpdateSharedConstants.FailureCode> builder;
		
		public BlipHostController service;
		
		public AccountEntry account;
		
		public ILogger logger;
		
		public Action<DownloadProgressSnapshot> onReport;
		
		public Action onComplete;
		
		private AppConfig config;
		
		private AppConfig currentConfig;
		
		private TaskAwaiter<byte[]> downloadAwaiter;
		
		/// <summary>
		/// Passes the boxed state machine to the builder.
		/// </summary>
		[System.Diagnostics.DebuggerHidden]
		void System.Runtime.CompilerServices.IAsyncStateMachine.SetStateMachine(System.Runtime.CompilerServices.IAsyncStateMachine a)
		{
			this.builder.SetStateMachine(a);
		}
	}

	/// <summary>
	/// Background service that owns the relay link coordinator and logs its own shutdown.
	/// </summary>
	public sealed class RelayLinkHandler : ServiceBase
	{
		readonly Microsoft.Extensions.Logging.ILoggerFactory loggerFactory;
		readonly CancellationTokenCallback cancellationCallback;
		
		readonly TokenIssuer tokenIssuer;

		readonly LinkHealthSource linkHealth;

		readonly StateObservable<ClientSession> clientSession;
		readonly EnrollmentClient enrollmentClient;

		readonly RelayLinkStatusRoot linkStatus;
		readonly ValueNotifier<Detector2> detectorNotifier;
		readonly ValueNotifier<CancelMessage> cancelNotifier;

		Microsoft.Extensions.Logging.ILogger<BlipHostController.RelayLinkHandler> logger;
		
		RefreshCoordinator<ClientSession, CertificateKeyProvider> links;
		
		HealthCheckHandle healthCheck;
		/// <summary>
		/// All dependencies are stored as given, and the logger is created from the same factory a.
		/// </summary>
		public RelayLinkHandler(Microsoft.Extensions.Logging.ILoggerFactory a, CancellationTokenCallback b, TokenIssuer c, LinkHealthSource e, StateObservable<ClientSession> f, EnrollmentClient g, Obvilin.BlipData.ObvilinService.Hoster.RelayLinkStatusRoot i, ValueNotifier<Detector2> k, ValueNotifier<CancelMessage> m) : base(new[] { typeof(MessageSubscription<RelayMessage>) })
		{
			loggerFactory = a;
			cancellationCallback = b;
			tokenIssuer = c;
			linkHealth = e;
			clientSession = f;
			enrollmentClient = g;
			linkStatus = i;
			detectorNotifier = k;
			cancelNotifier = m;
			logger = Microsoft.Extensions.Logging.LoggerFactoryExtensions.CreateLogger<RelayLinkHandler>(a);
		}
		
		/// <summary>
		/// Returns the coordinator, which may be null; MeasureRelayRtt checks for that before
		/// calling Reset.
		/// </summary>
		public RefreshCoordinator<ClientSession, CertificateKeyProvider> Links
		{
			get
			{
				return this.links;
			}
		}
		
		/// <summary>
		/// Detaches the detector notifier before logging that the service ended.
		/// </summary>
		protected override void ShutdownLinks()
		{
			this.detectorNotifier.Detach();
			this.logger.LogInformation("Hoster background service ended.");
		}
		
		protected override void LogEvent(string a)
		{
			this.logger.LogInformation("Hoster background service ending by \"{Reason}\"...", a);
		}
	}

	/// <summary>
	/// Matches accounts by exact, case-sensitive name using string ==. Both methods compare the
	/// same values.
	/// </summary>
	private sealed class NameFilter
	{
		public string accountName;
		public NameFilter()
		{
		}
		
		internal bool IsSameAccount(AccountEntry a)
		{
			return a.Name == this.accountName;
		}
		
		internal bool IsSameAccountName(AccountEntry a)
		{
			return a.Name == this.accountName;
		}
	}

	/// <summary>
	/// Passes on only the first lookup response to reply; later responses are dropped. The replied
	/// flag is not synchronised.
	/// </summary>
	private sealed class SingleResponseForwarder
	{
		public Action<BlipMessageFromService> reply;
		
		public bool replied;
		public SingleResponseForwarder()
		{
		}
		
		internal void OnResponse(BlipLookupIPActivityResponseMessageFromService a)
		{
			if (this.replied)
			{
				return;
			}
			this.replied = true;
			this.reply.Invoke(a);
		}
	}
	
	/// <summary>
	/// Newtonsoft.Json-serialised settings. SimulatedHealth stays null if the JSON has no such
	/// property.
	/// </summary>
	[Newtonsoft.Json.JsonObjectAttribute]
	public sealed class SimulatedHealthSettings
	{
		Dictionary<string, bool> simulatedHealth;
		
		[Newtonsoft.Json.JsonPropertyAttribute]
		public Dictionary<string, bool> SimulatedHealth
		{
			get
			{
				return this.simulatedHealth;
			}
			set
			{
				this.simulatedHealth = value;
			}
		}
	}
	
	/// <summary>
	/// Async state machine for the maintenance upgrade check. state -1 runs from the start, 0
	/// resumes after the overview lookup, 1 resumes after the license check, and -2 means it has
	/// finished.
	/// </summary>
	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto)]
	private struct UpgradeCheckStateMachine : System.Runtime.CompilerServices.IAsyncStateMachine
	{
		public int state;
		public System.Runtime.CompilerServices.AsyncTaskMethodBuilder builder;
		
		public BlipHostController service;
		
		private ILogger logger;
		
		private TaskAwaiter<AccountOverview> overviewAwaiter;
		
		private TaskAwaiter<bool> checkAwaiter;
		
		void System.Runtime.CompilerServices.IAsyncStateMachine.MoveNext()
		{
			// Any state other than 1 goes into the first branch; state 0 skips setup and only
			// collects the pending overview.
			int a = this.state;
			BlipHostController b = this.service;
			try
			{
				if (a != 1)
				{
					bool upgradeStarted = false;
					TaskAwaiter<AccountOverview> g;
					if (a == 0)
					{
						g = this.overviewAwaiter;
						// The stored awaiter is cleared after it is read, and state goes back to
						// -1 while the code runs.
						this.overviewAwaiter = default(TaskAwaiter<AccountOverview>);
						this.state = -1;
					}
					else
					{
						this.logger = b.loggerFactory.CreateLogger("Obvilin.Service.JailPrison.HostProgram");
						AlertEvent c = b.licenseService.GetAlertLog().GetSnapshot().Value();
						// If a server-demanded upgrade is already recorded, the check is skipped
						// and the machine finishes without awaiting anything.
						Guid? f = b.hoster.Basic.Operations.StartedUpgradeOption.Value?.UpgradeID;
						if (f != null)
						{
							Guid d = f.GetValueOrDefault();
							this.logger.LogInformation("Started for server-demanded upgrade option {UpgradeID}.", d);
							upgradeStarted = true;
							g = default(TaskAwaiter<AccountOverview>);
						}
						else
						{
							this.logger.LogInformation("Not started for server-demanded upgrade option.");
							g = b.clock.FindAsync(
								"Jail prison service maintenance interval update check requested",
								"Jail prison service maintenance interval check",
								c.ToString()).GetAwaiter();
							// If the lookup is still pending, the awaiter is saved with state 0
							// and the machine returns. The builder calls MoveNext again when the
							// lookup completes.
							if (!g.IsCompleted)
							{
								this.state = 0;
								this.overviewAwaiter = g;
								this.builder.AwaitUnsafeOnCompleted(ref g, ref this);
								return;
							}
						}
					}
					if (!upgradeStarted)
					{
						AccountOverview j = g.GetResult();
						this.logger.LogInformation("Scheduling both integrity check-and-repair and potential upgrade checks.");
						// These snapshots are read and their values are not kept.
						b.licenseService.GetEventLog().GetSnapshot().Value();
						b.licenseService.GetTimeoutPolicy().GetSnapshot().Value();
						// The license check gets the overview and null. Its bool result is read
						// only so that any exception it holds is rethrown.
						TaskAwaiter<bool> k = b.CheckLicenseAsync(j, null).GetAwaiter();
						if (!k.IsCompleted)
						{
							this.state = 1;
							this.checkAwaiter = k;
							this.builder.AwaitUnsafeOnCompleted(ref k, ref this);
							return;
						}
						k.GetResult();
					}
				}
				else
				{
					TaskAwaiter<bool> k = this.checkAwaiter;
					this.checkAwaiter = default(TaskAwaiter<bool>);
					this.state = -1;
					k.GetResult();
				}
			}
			catch (Exception n)
			{
				// Any exception ends the machine in state -2 and faults the returned task.
				this.state = -2;
				this.logger = null;
				this.builder.SetException(n);
				return;
			}
			// The logger is cleared on both the success path and the failure path.
			this.state = -2;
			this.logger = null;
			this.builder.SetResult();
		}
		[System.Diagnostics.DebuggerHidden]
		void System.Runtime.CompilerServices.IAsyncStateMachine.SetStateMachine(System.Runtime.CompilerServices.IAsyncStateMachine a)
		{
			this.builder.SetStateMachine(a);
		}
	}

	/// <summary>
	/// Same contract as PendingResponseAwaiter: only a PeerListMessage completes the source, and it
	/// completes once at most.
	/// </summary>
	private sealed class PendingReplyAwaiter
	{
		public TaskCompletionSource<PeerListMessage> completion;
		public PendingReplyAwaiter()
		{
		}
		
		internal void SetResponse(ObjectBase a)
		{
			PeerListMessage b = a as PeerListMessage;
			if (b != null)
			{
				this.completion.TrySetResult(b);
				return;
			}
		}
	}

	private sealed partial class DownloadProgressPump
	{
		/// <summary>
		/// Replaced on each SetSettings call.
		/// </summary>
		public DownloadProgressSnapshot currentSettings;
		
		public DownloadProgressSnapshot pendingSettings;
		public bool stopped;
		public bool stopRequested;
		
		public UpgradeOptionDispatcher upgradeHandler;
		
		public UpgradeContext upgradeContext;
		public DownloadProgressPump()
		{
		}
		
		internal void SetSettings(DownloadProgressSnapshot a)
		{
			this.currentSettings = a;
		}
		
		/// <summary>
		/// The full fence keeps stopRequested from being written after stopped, so a reader that
		/// sees stopped also sees stopRequested.
		/// </summary>
		internal void RequestStop()
		{
			this.stopRequested = true;
			Thread.MemoryBarrier();
			this.stopped = true;
		}
		
		/// <summary>
		/// Logs the release ID and hands it to the upgrade dispatcher as its token.
		/// </summary>
		internal void HandleUpgradeId(Guid a)
		{
			this.upgradeContext.logger.LogInformation("Version upgrade reports completed, ready to execute upgrade of installed release {ReleaseID}.", a);
			this.upgradeHandler.SetToken(a);
		}
		
		/// <summary>
		/// Records how the upgrade task ended. The default FailureCode counts as success: it
		/// records a failure entry with a null reason and marks the source ready. For example, a
		/// non-default code records its name as the reason. A faulted task records its first inner
		/// exception, and a cancelled task records nothing.
		/// </summary>
		internal void OnUpgradeCompleted(Task<UpdateSharedConstants.FailureCode> a)
		{
			if (a.IsCompletedSuccessfully)
			{
				UpdateSharedConstants.FailureCode b = a.Result;
				if (b == default(UpdateSharedConstants.FailureCode))
				{
					this.upgradeContext.owner.hoster.Basic.Operations.AttemptedUpgradeOptionFailure.Update(new AttemptedUpgradeOptionFailure(this.upgradeContext.optionName, new Guid?(this.upgradeContext.licenseId), null));
					this.upgradeContext.logger.LogInformation("Potential specific version upgrade succeeded.");
					this.upgradeHandler.MarkSourceReady();
				}
				else
				{
					this.upgradeContext.owner.hoster.Basic.Operations.AttemptedUpgradeOptionFailure.Update(new AttemptedUpgradeOptionFailure(this.upgradeContext.optionName, new Guid?(this.upgradeContext.licenseId), b.ToString()));
					this.upgradeContext.logger.LogInformation("Did not start specific version upgrade: {Reason}", b);
				}
			}
			else if (a.IsFaulted)
			{
				// Only the first inner exception is recorded, with "Exception: " in front.
				this.upgradeContext.owner.hoster.Basic.Operations.AttemptedUpgradeOptionFailure.Update(new AttemptedUpgradeOptionFailure(this.upgradeContext.optionName, new Guid?(this.upgradeContext.licenseId), "Exception: " + a.Exception.InnerExceptions.First().ToString()));
			}
		}
	}
}
