/*
 * Keeps a firewall blocking provider in step with the service's ban list, and reports individual
 * ban changes through the event log and mail. TryProcess must run first: it stores the startup
 * state, loads settings, subscribes to two service events, picks a provider through
 * ObtainBlockingProvider and then pushes the current ban list into it. iBooted is set only after
 * that push, so startup bans trigger no notifications. Each later ban-list change is stored as an
 * array and as a concatenated fingerprint string, installed into the active provider, and compared
 * by IP range on a background task. YearMonthPair is a small immutable pair with value equality,
 * and FirewallOpeningCatalog supplies the openings handed to each selected provider.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Mail;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Obvilin.Client;
using Obvilin.Client.Core;
using Obvilin.ClientCommon;
using Obvilin.ProviderInterface;
using Obvilin.ProviderInterface.Annotations;
using Environment = System.Environment;

/// <summary>
/// Immutable two-value pair whose Equals and GetHashCode compare both components, so equal pairs
/// can serve as one dictionary or set key.
/// </summary>
internal sealed class YearMonthPair<T0, T1>
{
	/// <summary>
	/// Hidden from the debugger so only the Year and Month properties appear when inspecting an
	/// instance.
	/// </summary>
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private readonly T0 _year;
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private readonly T1 _month;

	[DebuggerHidden]
	public YearMonthPair(T0 a, T1 b)
	{
		_year = a;
		_month = b;
	}

	public T0 Year { get { return _year; } }
	public T1 Month { get { return _month; } }

	[DebuggerHidden]
	public override String ToString()
	{
		var sb = new StringBuilder();
		// The text comes from resolver fragments placed before, between and after the two values;
		// each value is appended through its own ToString.
		sb.Append(StringResolver.GetString(2036267694));
		sb.Append(_year);
		sb.Append(StringResolver.GetString(2036267710));
		sb.Append(_month);
		sb.Append(StringResolver.GetString(2036266016));
		return sb.ToString();
	}

	[DebuggerHidden]
	public override Boolean Equals(Object a)
	{
		// The as-cast yields null for null or for any other type, so those compare unequal; the
		// class is sealed, so a non-null result always has exactly this type.
		var b = a as YearMonthPair<T0, T1>;
		return
			b != null &&
			EqualityComparer<T0>.Default.Equals(_year, b._year) &&
			EqualityComparer<T1>.Default.Equals(_month, b._month);
	}

	[DebuggerHidden]
	public override Int32 GetHashCode()
	{
		// Multiply-and-add combination: each step multiplies the running value by a constant and
		// adds a component hash, so swapped components usually hash differently. In the default
		// unchecked context the products wrap around instead of throwing.
		Int32 hashCode = -1783486043;
		hashCode = -1521134295 * hashCode + EqualityComparer<T0>.Default.GetHashCode(_year);
		hashCode = -1521134295 * hashCode + EqualityComparer<T1>.Default.GetHashCode(_month);
		return hashCode;
	}
}

/// <summary>
/// One instance serves the whole service run, and all callbacks read the state stored by
/// TryProcess. The service-event handlers and the background diff task may run on other threads
/// than TryProcess.
/// </summary>
public sealed class FirewallBlockManager : IProcessor
{
	/// <summary>
	/// Set in TryProcess before any subscription is made, so every callback registered there can
	/// rely on it.
	/// </summary>
	private Universe iStartupState;
	private CancellationToken iCancellationToken;
	/// <summary>
	/// The active provider session. It stays null until SwitchToProvider installs a Supported
	/// provider, and it is replaced only there.
	/// </summary>
	private FirewallAdjusterPluginBlocker iObtainedProvider;
	/// <summary>
	/// Holds the most recently received ban array. SplatPreviousBanInstructionsString writes it
	/// together with iPreviousBanInstructionsString, so the two always describe the same list.
	/// </summary>
	private BanInstruction[] iPreviousBanInstructions_OLD;
	private String iPreviousBanInstructionsString;
	/// <summary>
	/// Rebuilt from settings on every subscribed service event, so each mail uses the addresses
	/// current at that moment.
	/// </summary>
	private RuleRecipients iRecipientEmailAddresses;
	private Settings iSettingsStore;
	/// <summary>
	/// Checked by OnChangedIPRange before any mail is built. It starts false and is set to true by
	/// Shutdown.
	/// </summary>
	private Boolean iSendingEmailForNewRuleIsAllowed = false;
	/// <summary>
	/// Stays false through the initial push in TryProcess; HandleNewBanInstructions ignores changes
	/// until it is true.
	/// </summary>
	private Boolean iBooted = false;

	public FirewallBlockManager()
	{
		// Do nothing
	}

	// ------------------------------------------------------
	private static readonly String NOTINCOMMONPACKAGE_NEWLINE = System.Environment.NewLine;

	// ------------------------------------------------------
	public void Shutdown()
	// ------------------------------------------------------
	{
		// Changes only the mail flag; subscriptions, the active provider and its installed rules
		// stay as they are.
		iSendingEmailForNewRuleIsAllowed = true;
	}

	// ------------------------------------------------------
	public Boolean TryProcess(Universe aStartupState, CancellationToken aCancellationToken)
	// ------------------------------------------------------
	{
		iStartupState = aStartupState;
		iCancellationToken = aCancellationToken;

		// Settings are read through the repository factory; other methods build fresh Settings
		// objects, so each of them sees the current stored values.
		iSettingsStore = new Settings(aStartupState.RepositoryFactory);
		FlagStore.LoadFlag(iSettingsStore);

		var serviceEventsAdaptr = iStartupState.ServiceEventsSubscriber;
		// The first handler only refreshes recipients. The direct call after it fills them at
		// once, so mails sent before the first event have addresses.
		serviceEventsAdaptr.SubscribeToEvent(OnNextServiceEvent, StringResolver.GetString(2036209324), new[] { StringResolver.GetString(2036259095) });
		WriteRecipientEmailAddressesFromEverything();

		// Passing true makes a failure post the fatal no-support report. The result is only
		// logged, and TryProcess goes on and returns true either way.
		var blockingProviderCouldBeObtained = ObtainBlockingProvider(true);

		wLog2.Log(String.Format(StringResolver.GetString(2036209344), blockingProviderCouldBeObtained), 5);

		var previousBanInstructions = aStartupState.FirewallInstructions.BanInstructions;
		// Stores the startup list, because SwitchToProvider reinstalls the stored list whenever a
		// later event selects a different provider.
		SplatPreviousBanInstructionsString(previousBanInstructions);


		var serviceEventsAdaptr2 = iStartupState.ServiceEventsSubscriber;
		// The second handler repeats provider selection without the fatal report, so a provider
		// that becomes Supported later can still take over.
		serviceEventsAdaptr2.SubscribeToEvent(OnNextServiceEventObtainBlockingProvider, StringResolver.GetString(2036209368), new[] { StringResolver.GetString(2036259095) });


		// Subscribing before the explicit call below means later changes arrive through this
		// handler, while the call covers the list that already exists.
		iStartupState.FirewallInstructions.BanInstructionsChanged += OnBanInstructionsChanged;

		// Installs the current list into the chosen provider. Because iBooted is still false, the
		// diff step only logs, so startup bans are neither recorded nor mailed.
		OnBanInstructionsChanged(iStartupState.FirewallInstructions.BanInstructions);


		iBooted = true;

		return true;
	}

	// ------------------------------------------------------
	private void OnNextServiceEvent(ServiceEvent[] aServiceEvents)
	// ------------------------------------------------------
	{
		WriteRecipientEmailAddressesFromEverything();
	}

	// ------------------------------------------------------
	private void WriteRecipientEmailAddressesFromEverything()
	// ------------------------------------------------------
	{
		var settings = new Settings(iStartupState.RepositoryFactory);
		// Constructor order is add recipient first, then remove recipient, matching the
		// SendAddRuleTo and SendRemoveRuleTo settings.
		iRecipientEmailAddresses = new RuleRecipients
			(settings.SendAddRuleTo, settings.SendRemoveRuleTo);
	}

	// ------------------------------------------------------
	private void OnNextServiceEventObtainBlockingProvider(ServiceEvent[] aServiceEvents)
	// ------------------------------------------------------
	{
		ObtainBlockingProvider(false);
	}

	// ------------------------------------------------------
	private void SelectBlockingProvider(IFirewallAdjuster aProvider, String aProviderName)
	// ------------------------------------------------------
	{
		// The log adapter forwards only the message text to the service log and drops the error
		// flag.
		aProvider.EstablishStructure(FirewallOpeningCatalog.GetOpenings(), new ActionProviderLog((message, isError) => iStartupState.LogFromService(message)));

		var settings = new Settings(iStartupState.RepositoryFactory);
		// Persists the provider name, so the next ObtainBlockingProvider call can find it as
		// previouslyActive and clear its rules if another provider wins.
		settings.CurrentlyActiveBlockingProvider = aProviderName;
	}

	// ------------------------------------------------------
	private Boolean ObtainBlockingProvider(Boolean aReportFailure)
	// ------------------------------------------------------
	{
		// Excluded only from the fallback scan below; a provider of this type can still be used
		// when it is configured by name.
		var skippedTypes = new[] { typeof(DryRunBlockingProvider) };

		// Creates fresh instances of every registered type on each call. Types whose instance is
		// not an IBlockingProvider are dropped by the null check, and array order sets the
		// fallback priority.
		var providers = BlockingProviders.BlockingProviderTypes
			.Select(t => new TypeInstancePair<Type, IBlockingProvider>(t, Activator.CreateInstance(t) as IBlockingProvider))
			.Where(a => a.instance != null)
			.Select(a => new NamedProviderEntry<TypeInstancePair<Type, IBlockingProvider>, String>(a, a.instance.ProviderName))
			.Select(a => new ProviderDescriptor<Type, String, IBlockingProvider>(a.GetValue().First, a.name, a.GetValue().instance))
			.ToArray();

		// Used for providers that expose no port opener of their own; it becomes null when the
		// Windows firewall cannot open ports.
		IFirewallLocalPortsOpener defaultPortOpener = WindowsFirewallLocalPortsOpener.Instance;
		if (!defaultPortOpener.CanOpenPorts)
		{
			defaultPortOpener = null;
		}

		var settings = new Settings(iStartupState.RepositoryFactory);
		var configuredProviderName = settings.BlockingProvider;
		var activeProviderName = settings.CurrentlyActiveBlockingProvider;

		FirewallAdjusterPluginBlocker chosen = null;
		// A whitespace-only name counts as no configured provider, so selection goes straight to
		// the fallback scan.
		var hasConfiguredProvider = !String.IsNullOrWhiteSpace(configuredProviderName);
		var notConfigured = new List<Tuple<String, SupportResult>>();
		var unavailable = new List<Tuple<String, SupportResult>>();

		// Found by the persisted name. Because every instance comes from the same providers array,
		// the later reference comparisons tell whether the winner is a different provider.
		// Example: persisted A and chosen B gives A's rules cleared.
		var previouslyActive = providers.FirstOrDefault(a => a.Name == activeProviderName);

		if (hasConfiguredProvider)
		{
			var configured = providers.FirstOrDefault(a => a.Name == configuredProviderName);
			if (configured == null || configured.Instance == null)
			{
				wLog2.Log(String.Format(StringResolver.GetString(2036209415), configuredProviderName), 0);
			}
			else
			{
				var provider = configured.Instance;
				var session = new FirewallAdjusterPluginBlocker(provider, provider.FirewallLocalPortsOpener ?? defaultPortOpener);
				var support = session.GetSupport();
				// Every probed provider's support result is posted, whatever its outcome.
				iStartupState.PostSupport(session.SupportOrigin, support);

				// Sessions that are not chosen are disposed; Unavailable and
				// SupportedButNotConfigured results are also collected for a possible fatal
				// report.
				if (support.Support == Support.Unavailable)
				{
					wLog2.Log(String.Format(StringResolver.GetString(2036209458), provider.ProviderName, session.SupportOrigin, support), 0);
					unavailable.Add(new Tuple<String, SupportResult>(session.SupportOrigin, support));
					session.Dispose();
				}
				else if (support.Support == Support.SupportedButNotConfigured)
				{
					wLog2.Log(String.Format(StringResolver.GetString(2036209521), provider.ProviderName, session.SupportOrigin, support), 0);
					notConfigured.Add(new Tuple<String, SupportResult>(session.SupportOrigin, support));
					session.Dispose();
				}
				else if (support.Support == Support.Supported)
				{
					chosen = session;
					wLog2.Log(String.Format(StringResolver.GetString(2036209625), provider.ProviderName, session.SupportOrigin), 0);
					SelectBlockingProvider(chosen, configured.Instance.ProviderName);

					// A temporary session for the previously active provider installs an empty
					// list into it, removing the rules that provider left behind.
					if (previouslyActive != null && previouslyActive.Instance != configured.Instance)
					{
						wLog2.Log(String.Format(StringResolver.GetString(2036207633),
							previouslyActive.Name, previouslyActive.Instance.FriendlyName, configuredProviderName, configured.Instance.FriendlyName), 0);
						var previousSession = new FirewallAdjusterPluginBlocker(previouslyActive.Instance, previouslyActive.Instance.FirewallLocalPortsOpener ?? defaultPortOpener);
						ClearBans(previousSession);
					}
				}
				else
				{
					wLog2.Log(String.Format(StringResolver.GetString(2036207728), provider.ProviderName, session.SupportOrigin, support.Support), 0);
					session.Dispose();
				}
			}
		}

		// Runs when nothing was configured or the configured provider was not Supported. Providers
		// are probed in array order, and the first Supported one wins through the break.
		if (chosen == null)
		{
			wLog2.Log(String.Format(StringResolver.GetString(2036207786)), 0);
			foreach (var candidate in providers)
			{
				if (skippedTypes.Contains(candidate.Type))
				{
					continue;
				}

				var provider = candidate.Instance;
				if (provider == null)
				{
					continue;
				}

				var session = new FirewallAdjusterPluginBlocker(provider, provider.FirewallLocalPortsOpener ?? defaultPortOpener);
				var support = session.GetSupport();
				iStartupState.PostSupport(session.SupportOrigin, support);

				if (support.Support == Support.Unavailable)
				{
					wLog2.Log(String.Format(StringResolver.GetString(2036207860), provider.ProviderName, session.SupportOrigin, support), 0);
					unavailable.Add(new Tuple<String, SupportResult>(session.SupportOrigin, support));
					session.Dispose();
				}
				else if (support.Support == Support.SupportedButNotConfigured)
				{
					wLog2.Log(String.Format(StringResolver.GetString(2036207933), provider.ProviderName, session.SupportOrigin, support), 0);
					notConfigured.Add(new Tuple<String, SupportResult>(session.SupportOrigin, support));
					session.Dispose();
				}
				else if (support.Support == Support.Supported)
				{
					chosen = session;
					wLog2.Log(String.Format(StringResolver.GetString(2036208047), provider.ProviderName, session.SupportOrigin), 0);
					SelectBlockingProvider(chosen, provider.ProviderName);

					if (previouslyActive != null && previouslyActive.Instance != provider)
					{
						wLog2.Log(String.Format(StringResolver.GetString(2036208105),
							previouslyActive.Name, previouslyActive.Instance.FriendlyName, provider.ProviderName, provider.FriendlyName), 0);
						var previousSession = new FirewallAdjusterPluginBlocker(previouslyActive.Instance, previouslyActive.Instance.FirewallLocalPortsOpener ?? defaultPortOpener);
						ClearBans(previousSession);
					}
					break;
				}
				else
				{
					session.Dispose();
				}
			}
		}

		// Only the startup call reports failure. Event-driven calls return false quietly and leave
		// the current provider in place.
		if (chosen == null && aReportFailure)
		{
			iStartupState.PostFatalNoSupport(notConfigured.ToArray(), unavailable.ToArray());
			wLog2.Log(StringResolver.GetString(2036208208), 5);
			return false;
		}

		// A fresh session is created on every call, so sameness is checked by provider rather than
		// reference; when it matches, the new session is disposed, not switched to, and the
		// existing one stays in use.
		if (chosen != null && iObtainedProvider != null && chosen.IsSameProviderTypeAs(iObtainedProvider))
		{
			chosen.Dispose();
			return true;
		}

		if (chosen != null)
		{
			// Reached when nothing was active yet or the winner is a different provider type.
			SwitchToProvider(chosen);
			return true;
		}

		return false;
	}

	// ------------------------------------------------------
	private void SwitchToProvider(FirewallAdjusterPluginBlocker aNewProvider)
	// ------------------------------------------------------
	{
		// A session reference equal to the current one needs no work.
		var oldProvider = iObtainedProvider;
		if (ReferenceEquals(aNewProvider, oldProvider))
		{
			return;
		}

		SelectBlockingProvider(aNewProvider, aNewProvider.BlockingProviderName);
		// The new provider receives the stored list before the old provider is cleared, so the
		// bans are already in force in the new provider when the old rules go.
		aNewProvider.InstallRulesAndClearOldRules(iPreviousBanInstructions_OLD, iPreviousBanInstructionsString);
		// ClearBans accepts null, which covers the first switch, when no provider was active.
		ClearBans(oldProvider);
		iObtainedProvider = aNewProvider;
	}

	// ------------------------------------------------------
	private static void ClearBans(IFirewallAdjuster aProvider)
	// ------------------------------------------------------
	{
		if (aProvider == null)
		{
			return;
		}

		// An empty array with an empty fingerprint string asks the provider to install nothing and
		// remove its earlier rules.
		aProvider.InstallRulesAndClearOldRules(new BanInstruction[0], String.Empty);
	}

	// ------------------------------------------------------
	private void SplatPreviousBanInstructionsString(BanInstruction[] aBanInstructions)
	// ------------------------------------------------------
	{
		iPreviousBanInstructions_OLD = aBanInstructions;

		// Null and empty arrays both give an empty fingerprint string, but the array field keeps
		// the value exactly as passed, null included.
		if (aBanInstructions == null || aBanInstructions.Length == 0)
		{
			iPreviousBanInstructionsString = String.Empty;
		}
		else
		{
			// Initial capacity is 40 characters per instruction, so 3 instructions start at 120;
			// the builder grows if the fingerprints are longer.
			var sb = new StringBuilder(aBanInstructions.Length * 40);
			foreach (var aban in aBanInstructions)
			{
				sb.Append(aban.GetFirewallFingerprint());
			}
			iPreviousBanInstructionsString = sb.ToString();
		}
	}

	// ------------------------------------------------------
	private void OnBanInstructionsChanged(BanInstruction[] aReferenceBanInstructions)
	// ------------------------------------------------------
	{
		wLog2.Log(StringResolver.GetString(2036208244), 5);
		// Taken before the call below overwrites the field, because the diff needs the old list as
		// well as the new one.
		var prevBans_OLD = iPreviousBanInstructions_OLD;
		SplatPreviousBanInstructionsString(aReferenceBanInstructions);
		wLog2.Log(StringResolver.GetString(2036208306), 5);
		if (iObtainedProvider != null)
		{
			// With no active provider, nothing is installed, but the stored list and the diff are
			// still updated.
			iObtainedProvider.InstallRulesAndClearOldRules(aReferenceBanInstructions, iPreviousBanInstructionsString);
		}
		wLog2.Log(StringResolver.GetString(2036208361), 5);
		HandleNewBanInstructions(prevBans_OLD, aReferenceBanInstructions);
	}

	// ------------------------------------------------------
	private void HandleNewBanInstructions(BanInstruction[] oldInstructions, BanInstruction[] newInstructions)
	// ------------------------------------------------------
	{
		if (!iBooted)
		{
			wLog2.Log(StringResolver.GetString(2036208421), 0);
			return;
		}

		// The id ties together the start and end log lines of one background diff.
		var syncId = Guid.NewGuid();
		wLog2.LogIfSection(StringResolver.GetString(2036209169), String.Format(StringResolver.GetString(2036208465), syncId), 0);

		// Runs asynchronously, so the handler returns without waiting for the records, DNS lookups
		// or mails.
		Task.Factory.StartNew(() =>
		{
			var previous = oldInstructions
				.GroupBy(a => a.IPRange.ToString())
				.ToDictionary(a => a.Key, a => a.First());
			var current = newInstructions
				.GroupBy(a => a.IPRange.ToString())
				.ToDictionary(a => a.Key, a => a.First());

			var removedKeys = previous.Keys.Except(current.Keys);
			var addedKeys = current.Keys.Except(previous.Keys);

			wLog2.LogIfSection(StringResolver.GetString(2036209169), String.Format(StringResolver.GetString(2036209190), String.Join(StringResolver.GetString(2036249149), removedKeys)), 0);
			wLog2.LogIfSection(StringResolver.GetString(2036209169), String.Format(StringResolver.GetString(2036209222), String.Join(StringResolver.GetString(2036249149), addedKeys)), 0);

			foreach (var key in removedKeys)
			{
				var instr = previous[key];
				iStartupState.RecordBlockRemoval(instr);

				// Removed ranges pass true. In OnChangedIPRange that value selects the remove
				// recipient, the removal texts and MailSenderType.RemoveRule.
				OnChangedIPRange(instr, true);
			}
			foreach (var key in addedKeys)
			{
				var instr = current[key];
				iStartupState.RecordBlock(instr);

				OnChangedIPRange(instr, false);
			}

			wLog2.LogIfSection(StringResolver.GetString(2036209169), String.Format(StringResolver.GetString(2036209252), syncId), 0);
		});
	}

	// ------------------------------------------------------
	private void OnChangedIPRange(BanInstruction banInstruction, Boolean isAddition)
	// ------------------------------------------------------
	{
		// Blacklist entries are only logged; this check comes before the mail flag, so they never
		// reach the recipient step.
		if (banInstruction.IsFromBlacklist())
		{
			wLog2.LogIfSection(StringResolver.GetString(2036209169), String.Format(StringResolver.GetString(2036208508), banInstruction.IPRange.ToString(), isAddition ? StringResolver.GetString(2036208622) : StringResolver.GetString(2036208601)), 0);
			return;
		}
		if (!iSendingEmailForNewRuleIsAllowed)
		{
			wLog2.LogIfSection(StringResolver.GetString(2036209169), String.Format(StringResolver.GetString(2036208636), banInstruction.IPRange.ToString(), isAddition ? StringResolver.GetString(2036208622) : StringResolver.GetString(2036208601)), 0);
			return;
		}

		var recip = isAddition ? iRecipientEmailAddresses.GetRemoveRecipient() : iRecipientEmailAddresses.GetAddRecipient();

		// The recipient must be non-blank and contain the fragment returned by the resolver;
		// otherwise the change is only logged.
		if (String.IsNullOrWhiteSpace(recip) || !recip.Contains(StringResolver.GetString(2036256715)))
		{
			wLog2.LogIfSection(StringResolver.GetString(2036209169), String.Format(StringResolver.GetString(2036210749), recip ?? StringResolver.GetString(2036241919)), 0);
			return;
		}


		// These defaults remain for multi-address ranges. The lambda captures these variables, not
		// their values, so assignments made before it runs show up in the mail.
		var hostName = StringResolver.GetString(2036210802);
		var countryName = StringResolver.GetString(2036210842);
		Action onGeoResolved = () =>
		{
			var BlockDateTimeString =
				banInstruction.IsFromBlacklist() ?
				StringResolver.GetString(2036209284) :
				banInstruction.GetEndDateUTC().ToLocalTime().ToString(StringResolver.GetString(2036258816));

			var message = new MailMessage();
			if (isAddition)
			{
				message.Subject = String.Format(AppStatus.MessageText13, Environment.UserDomainName, Environment.MachineName);
				message.Body = String.Format(AppStatus.MessageText14, banInstruction.GetDescription());
				WriteToEventLog.Write(message.Subject + System.Environment.NewLine + message.Body, EventLogEntryType.Information, AppStatus.MessageCode13);
			}
			else
			{
				message.Subject = String.Format(AppStatus.MessageText11, Environment.UserDomainName, Environment.MachineName, banInstruction.IPRange, hostName, countryName, BlockDateTimeString);
				// A single condition is formatted on its own; several are joined with a blank line
				// between them.
				var BlockingInfo2 = banInstruction.GetConditions().Length == 1 ?
					iStartupState.BlockConditionFormatter.FormatBlockCondition
						(banInstruction.GetConditions().First(), false).ToBriefStringForMailReport() :
					String.Join(NOTINCOMMONPACKAGE_NEWLINE + NOTINCOMMONPACKAGE_NEWLINE, banInstruction.GetConditions().Select(b =>
						iStartupState.BlockConditionFormatter.FormatBlockCondition(b, false).ToBriefStringForMailReport()));
				message.Body = String.Format(AppStatus.MessageText12,
					banInstruction.IPRange, hostName, countryName, BlockDateTimeString, BlockingInfo2);
				WriteToEventLog.Write(message.Subject + System.Environment.NewLine + message.Body, EventLogEntryType.Information, AppStatus.MessageCode12);
			}


			// The flag selects the mail type the same way it selects the recipient: true maps to
			// RemoveRule.
			iStartupState.EventMailer.MailOnEvent(message.Subject, message.Body, isAddition ? MailSenderType.RemoveRule : MailSenderType.AddRule, null, false);
		};


		// Only single addresses get lookups. Reverse DNS runs synchronously on this background
		// thread, and any failure keeps the placeholder. The mail is sent from the geo lookup's
		// continuation once the country name is set.
		if (banInstruction.IPRange.CoversSingleAddress)
		{
			var remoteIP = banInstruction.IPRange.FirstAddress;

			hostName = StringResolver.GetString(2036210883);
			countryName = StringResolver.GetString(2036210906);
			try
			{
				var hostEntry = Dns.GetHostEntry(remoteIP);
				hostName = hostEntry.HostName;
			}
			catch { }
			GeoIPClient.Lookup(remoteIP, iStartupState).ContinueWith((t) =>
			{
				countryName = t.Result.CountryName;
				onGeoResolved();
			});
		}
		else onGeoResolved();
	}

	// ------------------------------------------------------
	private sealed class RuleRecipients
	// ------------------------------------------------------
	{
		/// <summary>
		/// Immutable snapshot of both addresses; a settings change replaces the whole object
		/// instead of editing it.
		/// </summary>
		private readonly String iRemoveRecipient;
		private readonly String iAddRecipient;

		public RuleRecipients(String aAddRecipient, String aRemoveRecipient)
		{
			iAddRecipient = aAddRecipient;
			iRemoveRecipient = aRemoveRecipient;
		}

		public String GetRemoveRecipient()
		{
			return iRemoveRecipient;
		}

		public String GetAddRecipient()
		{
			return iAddRecipient;
		}
	}

	// ------------------------------------------------------
	private sealed class ActionProviderLog : IProviderLog
	// ------------------------------------------------------
	{
		/// <summary>
		/// Adapts a delegate to IProviderLog. The constructor rejects null, so Log can call the
		/// delegate without checking.
		/// </summary>
		private readonly Action<String, Boolean> iLog;

		public ActionProviderLog([NotNull] Action<String, Boolean> aLog)
		{
			if (aLog == null) throw new ArgumentNullException(StringResolver.GetString(2036209307));
			iLog = aLog;
		}

		public void Log(String aMessage, Boolean aIsError = false)
		{
			iLog(aMessage, aIsError);
		}
	}
}

// ----------------------------------------------------------------
public static class FirewallOpeningCatalog
// ----------------------------------------------------------------
{
	/// <summary>
	/// Null entries are filtered out once, when the type initializes.
	/// </summary>
	private static readonly FirewallOpening[] Openings = new FirewallOpening[0].Where(a => a != null).ToArray();

	/// <summary>
	/// Wraps the shared array read-only, so providers cannot change the openings that other callers
	/// receive.
	/// </summary>
	internal static IEnumerable<FirewallOpening> GetOpenings()
	{
		return new ReadOnlyCollection<FirewallOpening>(Openings);
	}
}
