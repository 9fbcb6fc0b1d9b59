/*
 * Keeps a live status snapshot made of five sections: basic host info, license, locale, bans and
 * providers. The constructor registers each section as a SectionEntry, and that entry immediately
 * runs the section's producer method with a callback. Producers call the callback once, or each
 * time their source changes: local IPs, license info, a system clock change or a ban list event.
 * The callback stamps the section and stores it in the entry's current value. BeginObserving
 * combines every entry's value and, once none is null, rebuilds the aggregate on a dedicated
 * event-loop thread, stubbing sections as requested, and publishes it through CurrentStatus.
 */
using JetBrains.Annotations;
using NodaTime.TimeZones;
using Obvilin.Client;
using Obvilin.ClientCommon;
using Obvilin.ClientCommon.Core;
using Obvilin.Common;
using Obvilin.ProviderInterface;
using Obvilin.RemoteStatus.Common.Communication;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using Microsoft.Win32;

[SuppressMessage("ReSharper", "LoopCanBePartlyConvertedToQuery")]
internal sealed class RemoteStatusRelayService
{
	#region Fields

	/// <summary>
	/// Host that supplies license info, the observed ban list and the group templates used for
	/// exportable settings.
	/// </summary>
	private readonly ClientServiceHost mApplicationServiceData;
	private readonly CancellationToken mCancellationToken;
	/// <summary>
	/// Single dedicated thread on which the aggregate is rebuilt, so rebuilds triggered by
	/// different producers never overlap.
	/// </summary>
	private readonly EventLoopScheduler mEventLoopScheduler = new EventLoopScheduler();
	/// <summary>
	/// Published aggregate; it stays null until every section has produced a non-null value.
	/// </summary>
	private readonly MutableCurrentValue<RemoteStatusRelaySectionedStatusWrapper> mSectionedStatus = new MutableCurrentValue<RemoteStatusRelaySectionedStatusWrapper>(null);
	/// <summary>
	/// Registration order, which is also the order of the combined stream and the order in which
	/// ApplyTo fills the aggregate.
	/// </summary>
	private List<ISectionEntry> mSectionEntryList = new List<ISectionEntry>();
	/// <summary>
	/// Lookup by section wrapper type; registering the same type twice would overwrite the entry
	/// here while the list keeps both.
	/// </summary>
	private Dictionary<Type, ISectionEntry> mSectionEntryByTypeLookup = new Dictionary<Type, ISectionEntry>();
	/// <summary>
	/// Filled on the first basic-section build and reused afterwards, so exportable settings are
	/// computed once per service instance.
	/// </summary>
	private RemoteStatusRelayExportableSettings mCachedExportableSettings;

	#endregion

	#region Constructors

	public RemoteStatusRelayService([NotNull] ClientServiceHost a_applicationServiceData, CancellationToken a_cancellationToken)
	{
		// These fields must be set before the registrations below, because each producer runs
		// inside the SectionEntry constructor and the license and ban producers read
		// mApplicationServiceData.
		mApplicationServiceData = a_applicationServiceData;
		mCancellationToken = a_cancellationToken;

		// Register section policies BEGIN
		RegisterSectionPolicy<RemoteStatusRelayBasicSectionWrapper>((section, wrapper) => section.BasicSection = wrapper, GetCurrentBasicSectionIfChanged);
		RegisterSectionPolicy<RemoteStatusRelayLicenseSectionWrapper>((section, wrapper) => section.LicenseSection = wrapper, GetCurrentLicenseSectionIfChanged);
		RegisterSectionPolicy<RemoteStatusRelayLocaleSectionWrapper>((section, wrapper) => section.LocaleSection = wrapper, GetCurrentLocaleSectionIfChanged);
		RegisterSectionPolicy<RemoteStatusRelayBanSectionWrapper>((section, wrapper) => section.BanSection = wrapper, GetCurrentBanSectionIfChanged);
		RegisterSectionPolicy<RemoteStatusRelayProvidersSectionWrapper>((section, wrapper) => section.ProvidersSection = wrapper, GetCurrentProvidersSectionIfChanged);
		// Register section policies END

		BeginObserving();
	}

	#endregion

	#region Public methods

	/// <summary>
	/// Returns the registered section types; each can be passed back to GetSectionByType.
	/// </summary>
	public Type[] GetSectionTypes()
	{
		return mSectionEntryByTypeLookup.Keys.ToArray();
	}

	#endregion

	#region Private methods: Registration

	/// <summary>
	/// Constructing the entry already runs the producer, so the section may hold a value before it
	/// is added to the list and lookup.
	/// </summary>
	private void RegisterSectionPolicy<TSection>(Action<RemoteStatusRelaySectionedStatusWrapper, TSection> assignSectionToSectionedStatusWrapperAction, Action<Action<TSection>> getCurrentSectionIfChangedAction)
		where TSection : RemoteStatusRelaySectionWrapper, new()
	{
		var entry = new SectionEntry<TSection>(assignSectionToSectionedStatusWrapperAction, getCurrentSectionIfChangedAction);

		mSectionEntryList.Add(entry);
		mSectionEntryByTypeLookup[typeof(TSection)] = entry;
	}

	/// <summary>
	/// GetNativeSystemInfo reports the machine's real architecture rather than the emulated one, so
	/// a 32-bit process on 64-bit Windows still gets AMD64 (9) and maps to X64.
	/// </summary>
	public static RemoteStatusRelayMachineArchitecture GetMachineArchitecture()
	{
		// RuntimeInformation class only available in .NETFramework 4.7.1 or greater.
		// Use GetNativeSystemInfo as a workaround.
		var systemInfo = new NativeSystemInfo();
		GetNativeSystemInfo(ref systemInfo);

		// The native field is a short, so each enum case is cast to int for the comparison.
		switch (systemInfo.ProcessorArchitecture)
		{
			case (int)ProcessorArchitecture.PROCESSOR_ARCHITECTURE_AMD64:
				return RemoteStatusRelayMachineArchitecture.X64;
			case (int)ProcessorArchitecture.PROCESSOR_ARCHITECTURE_INTEL:
				return RemoteStatusRelayMachineArchitecture.X86;
			case (int)ProcessorArchitecture.PROCESSOR_ARCHITECTURE_ARM:
				return RemoteStatusRelayMachineArchitecture.ARM32;
			case (int)ProcessorArchitecture.PROCESSOR_ARCHITECTURE_ARM64:
				return RemoteStatusRelayMachineArchitecture.ARM64;
			// IA64 and any value not listed above fall back to X86.
			default:
				return RemoteStatusRelayMachineArchitecture.X86;
		}
	}

	#endregion

	#region Private methods

	private void BeginObserving()
	{
		// CombineLatest emits only after every stream has produced at least once. The Where then
		// drops any combined list that still contains a null section, so nothing is published
		// until all sections are filled.
		var combinedStream = mSectionEntryList.Select(section => section.GetCurrentValue())
			.CombineLatest()
			.Where(sections => sections.All(section => section != null));

		// The handler runs on the event-loop thread, whichever thread the producer reported from.
		combinedStream.ObserveOn(mEventLoopScheduler).Subscribe(CreateAndAssignAggregationWrapperToSectionedStatus);
	}

	/// <summary>
	/// The entry's current value is the MutableCurrentValue&lt;TSection&gt; it created, so for a
	/// registered type the cast to the typed interface holds.
	/// </summary>
	public ICurrentValue<TSection> GetSection<TSection>() where TSection : RemoteStatusRelaySectionWrapper, new()
	{
		var sectionEntry = mSectionEntryByTypeLookup.GetOrDefault(typeof(TSection));
		var wrapped = (ICurrentValue<TSection>)sectionEntry.GetCurrentValue();
		return wrapped;
	}

	/// <summary>
	/// Untyped counterpart of GetSection, for callers holding a Type such as one from
	/// GetSectionTypes.
	/// </summary>
	public ICurrentValue<RemoteStatusRelaySectionWrapper> GetSectionByType([NotNull] Type resourcesSectionType)
	{
		var sectionEntry = mSectionEntryByTypeLookup.GetOrDefault(resourcesSectionType);
		var wrapped = sectionEntry;
		return wrapped.GetCurrentValue();
	}

	public ICurrentValue<RemoteStatusRelaySectionedStatusWrapper> CurrentStatus()
	{
		return mSectionedStatus;
	}

	/// <summary>
	/// Count is the number of instructions. Provider and rule names are replaced by integer indexes
	/// shared across all bans. Object initializer members are assigned in order, so Bans is fully
	/// materialized before Providers and Rules read the index tables. Example: bans with providers
	/// "A","B" and then "A" get indexes 0,1 and 0, and Providers becomes ["A","B"].
	/// </summary>
	private RemoteStatusRelayBanSectionWrapper BanInstructionsToRemoteStatusRelayBanSectionWrapper(BanInstruction[] a_banInstructions)
	{
		var indexes = new BanIndexes();
		var remoteStatusRelayBanSectionWrapper = new RemoteStatusRelayBanSectionWrapper { Count = a_banInstructions.Length };
		var remoteStatusRelayBanInfo = new RemoteStatusRelayBanInfo
		{
			Bans = a_banInstructions.Select(x => BanInstructionToRemoteStatusRelayBanInstruction(x, indexes)).ToArray(),
			Providers = indexes.ProviderNames().ToArray(),
			Rules = indexes.RuleNames().ToArray()
		};

		remoteStatusRelayBanSectionWrapper.BanInfo = remoteStatusRelayBanInfo;

		return remoteStatusRelayBanSectionWrapper;
	}

	private RemoteStatusRelayIPRange IPRangeToRemoteStatusRelayIPRange(IPRange a_ipRange)
	{
		return RemoteStatusRelayIPRange.Make(a_ipRange);
	}

	/// <summary>
	/// Each block condition becomes a provider index, a rule index and an optional country code,
	/// all resolved against the shared indexes.
	/// </summary>
	private RemoteStatusRelayBanInstruction BanInstructionToRemoteStatusRelayBanInstruction(BanInstruction a_banInstruction, BanIndexes a_indexes)
	{
		var remoteStatusRelayBanInstructionProviderConditionArray = a_banInstruction.BlockConditionsAsEnumerable
			.Select(x => new
				{
					ProviderName = x.ProviderName,
					RuleName = x.RuleName,
					Condition = x
				})
			.Select(x => new RemoteStatusRelayBanInstructionProviderCondition
			{
				Provider = a_indexes.IndexProvider(x.ProviderName),
				Rule = a_indexes.IndexRule(x.RuleName),
				CountryCodeIfCountryBlock = GetISO3CountryCodeIfCountryBlockBanInstruction(x.Condition)
			}).ToArray();

		// Forgiving blocks apply only to a range covering a single address that did not come from
		// a blacklist.
		bool supportsForgivingBlock = a_banInstruction.Range.CoversSingleAddress && !a_banInstruction.IsFromBlacklist;

		RemoteStatusRelayBanInstruction remoteStatusRelayBanInstruction = new RemoteStatusRelayBanInstruction
		{
			Reportable = a_banInstruction.IsReportable,
			FromBlacklist = a_banInstruction.IsFromBlacklist,
			EndDateUTC = a_banInstruction.BanEndDateUTC,
			FilteredIPRange = IPRangeToRemoteStatusRelayIPRange(a_banInstruction.IPRange),
			ProviderConditions = remoteStatusRelayBanInstructionProviderConditionArray,
			SupportsForgivingBlock = supportsForgivingBlock
		};

		return remoteStatusRelayBanInstruction;
	}

	/// <summary>
	/// Returns a code only when the condition's provider is the country-block provider and the
	/// condition has a country meta observation carrying a string CountryCodeIfAny field; otherwise
	/// it returns null.
	/// </summary>
	private string GetISO3CountryCodeIfCountryBlockBanInstruction(BlockCondition a_blockCondition)
	{
		BlockCondition countryCondition = (BlockCondition.CM_COUNTRY_BLOCK_NAME == a_blockCondition.ProviderName) ? a_blockCondition : null;
		if (countryCondition != null)
		{
			// Sorting newest first makes FirstOrDefault pick the most recent country observation.
			IDetectorObservation singleObservation = countryCondition.ObservationsAsEnumerable
				.OrderByDescending(g => g.UTCTimestamp)
				.FirstOrDefault(i => DetectorObservationConstants.CountryMetaObservationType == i.ObservationType);
			if (singleObservation != null)
			{
				DetectorExtraStringFieldInfo extraStringFieldInfo = singleObservation.ExtraInfo.GetFieldInfo("CountryCodeIfAny") as DetectorExtraStringFieldInfo;
				if (extraStringFieldInfo != null)
				{
					string codeIfAny = singleObservation.ExtraInfo[extraStringFieldInfo];
					return codeIfAny;
				}
			}
		}

		return null;
	}

	/// <summary>
	/// Rebuilds the groups from the host's viewing templates on every call and overwrites the cache
	/// with the result.
	/// </summary>
	private RemoteStatusRelayExportableSettings GetCurrentExportableSettingsIfChanged([NotNull] ClientServiceHost a_applicationServiceData)
	{
		var returnValue = new RemoteStatusRelayExportableSettings()
		{
			Groups = a_applicationServiceData.GetGroupsViewingTemplates().Select(d => ModelGroupViewingTemplateToExportableGroup(d)).ToArray()
		};

		mCachedExportableSettings = returnValue;

		return returnValue;
	}

	/// <summary>
	/// The group's Key comes from the template title and its Label from the template name.
	/// </summary>
	private RemoteStatusRelayExportableSettingGroup ModelGroupViewingTemplateToExportableGroup(NamedItemGroup a_modelGroupViewingTemplate)
	{
		var remoteStatusRelayExportableSettingGroup = new RemoteStatusRelayExportableSettingGroup()
		{
			Key = a_modelGroupViewingTemplate.GetTitle(),
			Label = a_modelGroupViewingTemplate.GetName(),
			Settings = a_modelGroupViewingTemplate.GetItems().Select(c => ModelSettingViewingTemplateToExportableSetting(c)).ToArray(),
		};

		return remoteStatusRelayExportableSettingGroup;
	}

	private RemoteStatusRelayExportableSetting ModelSettingViewingTemplateToExportableSetting(Setting2 a_modelGroupViewingTemplate)
	{
		RemoteStatusRelayExportableSetting remoteStatusRelayExportableSetting = new RemoteStatusRelayExportableSetting()
		{
			Key = a_modelGroupViewingTemplate.Key,
			Label = a_modelGroupViewingTemplate.Label,
		};

		return remoteStatusRelayExportableSetting;
	}

	#endregion

	#region Private methods: Section policy methods

	/// <summary>
	/// Reads each entry's latest stored value rather than the list it receives, and always builds a
	/// fresh aggregate object before assigning it.
	/// </summary>
	private void CreateAndAssignAggregationWrapperToSectionedStatus(IList<RemoteStatusRelaySectionWrapper> newWrappers)
	{
		var sectionedStatus = new RemoteStatusRelaySectionedStatusWrapper();

		foreach (var sectionEntry in mSectionEntryList)
		{
			sectionEntry.ApplyTo(sectionedStatus, true);
		}

		mSectionedStatus.Value = sectionedStatus;
	}

	/// <summary>
	/// Version, OS version, architecture and settings are captured once at registration. Each later
	/// local-IP snapshot then yields a new basic section that reuses those captured values.
	/// </summary>
	private void GetCurrentBasicSectionIfChanged(Action<RemoteStatusRelayBasicSectionWrapper> a_changedSectionAction)
	{
		var clientVersion = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
		EnvironmentInfo.GetFullHostName();
		var operatingSystemVersion = Environment.OSVersion.Version;
		var machineArchitecture = GetMachineArchitecture();

		// Uses the cached settings when present, so the host templates are read only on the first
		// call.
		RemoteStatusRelayExportableSettings remoteStatusRelayExportableSettings = mCachedExportableSettings ?? GetCurrentExportableSettingsIfChanged(mApplicationServiceData);

		// Null IP snapshots are skipped, so a basic section is reported only once local addresses,
		// including IPv6, are known.
		LocalIPs.CurrentValues
			.Where(currentLocalIps => currentLocalIps != null)
			.Subscribe((LocalIPs.ICurrentLocalIPs currentLocalIps) =>
			{
				var ipAddresses = currentLocalIps.AddressesToLocalInterfacesIncludingIPv6.AsEnumerable().Select(a => RemoteStatusRelayIPAddress.Make(a)).ToArray();

				var currentBasicSection = new RemoteStatusRelayBasicSectionWrapper
				{
					ClientVersion = clientVersion,
					IPAddresses = ipAddresses,
					ServiceName = ApplicationServiceConstants.s_ServiceName,
					WindowsVersion = operatingSystemVersion.ToString(),
					WindowsVersionIsServer = WindowsVersion.IsServer,
					MachineArchitecture = machineArchitecture,
					ExportableSettings = remoteStatusRelayExportableSettings,
					AdditionalSupportedFeatures = new[] { ApplicationServiceConstants.c_RemoteStatusRelayFeatureProvidersSectionEnabled }
				};

				a_changedSectionAction(currentBasicSection);
			});
	}

	/// <summary>
	/// Forwards every non-null license info from the host's stream as a new license section.
	/// </summary>
	private void GetCurrentLicenseSectionIfChanged(Action<RemoteStatusRelayLicenseSectionWrapper> a_changedSectionAction)
	{
		var standardLicenseInfoWrapped = mApplicationServiceData.GetLicenseInfo();
		standardLicenseInfoWrapped.Subscribe(standardLicenseInfo =>
		{
			if (standardLicenseInfo != null)
			{
				RemoteStatusRelayLicenseSectionWrapper licenseSectionWrapper = new RemoteStatusRelayLicenseSectionWrapper { LicenseInfo = standardLicenseInfo };
				a_changedSectionAction(licenseSectionWrapper);
			}
		});
	}

	/// <summary>
	/// The offset is taken from two separate clock reads, and rounding absorbs the tiny gap between
	/// them. Example: a raw difference of 329.9999 minutes becomes 330.
	/// </summary>
	private static void GetCurrentLocaleSectionIfChanged(Action<RemoteStatusRelayLocaleSectionWrapper> a_changedSectionAction)
	{
		Action getLocalSectionNowAction = () =>
		{
			var localeZone = TzdbDateTimeZoneSource.Default.GetSystemDefaultId(); // .NET does not recognize the zone returned from this, but the human-readable names that .NET does recognize are not locale-specific.
			RemoteStatusRelayLocaleSectionWrapper localeSection = new RemoteStatusRelayLocaleSectionWrapper
			{
				UTCOffsetInMinutes = (int) Math.Round((DateTime.Now - DateTime.UtcNow).TotalMinutes),
				TZTimeZoneID = localeZone
			};

			a_changedSectionAction(localeSection);
		};

		// Recomputes the section whenever the system clock is changed; the handler stays attached
		// for the life of the process.
		SystemEvents.TimeChanged += (object sender, EventArgs e) => getLocalSectionNowAction();

		// Reports the current locale immediately, so the section has a value before any clock
		// change occurs.
		getLocalSectionNowAction();
	}

	/// <summary>
	/// Subscribing to BanInstructionsChanged before reading CurrentBanInstructions means a change
	/// arriving between the two steps still produces a new section.
	/// </summary>
	private void GetCurrentBanSectionIfChanged(Action<RemoteStatusRelayBanSectionWrapper> a_changedSectionAction)
	{
		Action<BanInstruction[]> recreateBanSectionAction = banInstructions =>
		{
			var banSectionWrapper = BanInstructionsToRemoteStatusRelayBanSectionWrapper(banInstructions);

			a_changedSectionAction(banSectionWrapper);
		};

		mApplicationServiceData.GetObservedBanList().BanInstructionsChanged += new BanInstructionsHandler(banInstructions => recreateBanSectionAction(banInstructions));
		recreateBanSectionAction(mApplicationServiceData.GetObservedBanList().CurrentBanInstructions);
	}

	/// <summary>
	/// Reports once from the known detector metadata, in detector order; this section is not
	/// refreshed afterwards.
	/// </summary>
	private static void GetCurrentProvidersSectionIfChanged(Action<RemoteStatusRelayProvidersSectionWrapper> a_changedSectionAction)
	{
		var detectors = AllKnownDetectors.GetAllMetadataInDetectorOrder();
		var providersInfo = detectors.Select(d => new RemoteStatusRelayProviderInfo { ProviderName = d.DetectorName, FriendlyName = d.FriendlyName, IsMetaDetector = d.IsMetaDetector, IsSystemProvided = d.IsSystemProvided }).ToArray();

		RemoteStatusRelayProvidersSectionWrapper section = new RemoteStatusRelayProvidersSectionWrapper() { ProvidersInfo = providersInfo, Count = providersInfo.Length, LastUpdatedUtc = DateTime.UtcNow };

		a_changedSectionAction(section);
	}

	#endregion

	#region Private types

	/// <summary>
	/// Maps provider, rule and other names to dense integer indexes for one ban section build. Only
	/// rule and other names map null to -1. Provider names must be non-null, because a null reaches
	/// Dictionary.TryGetValue, which throws for a null key.
	/// </summary>
	private sealed class BanIndexes
	{
		private readonly StringIndex mProviderIndex;
		private readonly StringIndex mRuleIndex;
		private readonly StringIndex mOtherIndex;

		public BanIndexes()
		{
			mProviderIndex = new StringIndex(false);
			mRuleIndex = new StringIndex(true);
			mOtherIndex = new StringIndex(true);
		}

		public int IndexProvider(string a_name) => mProviderIndex.GetOrAddIndex(a_name);

		public int IndexRule(string a_name) => mRuleIndex.GetOrAddIndex(a_name);

		public int IndexOther(string a_name) => mOtherIndex.GetOrAddIndex(a_name);

		public List<string> ProviderNames() => mProviderIndex.Names();

		public List<string> RuleNames() => mRuleIndex.Names();

		public List<string> OtherNames() => mOtherIndex.Names();

		/// <summary>
		/// Assigns indexes in first-seen order, so each index equals the name's position in the
		/// Names list.
		/// </summary>
		internal sealed class StringIndex
		{
			private readonly bool mNullMapsToMinusOne;
			private Dictionary<string, int> mIndexByName = new Dictionary<string, int>();
			private List<string> mNames = new List<string>();

			public StringIndex(bool a_nullMapsToMinusOne)
			{
				mNullMapsToMinusOne = a_nullMapsToMinusOne;
			}

			/// <summary>
			/// Example with null mapping on: the inputs "x","y","x",null return 0, 1, 0 and -1, and
			/// Names becomes ["x","y"].
			/// </summary>
			public int GetOrAddIndex(string a_name)
			{
				if (mNullMapsToMinusOne && a_name == null)
				{
					return -1;
				}

				int existingIndex;
				if (mIndexByName.TryGetValue(a_name, out existingIndex))
				{
					return existingIndex;
				}

				mNames.Add(a_name);
				int newIndex = mNames.Count - 1;
				mIndexByName[a_name] = newIndex;
				return newIndex;
			}

			/// <summary>
			/// Returns the live list, not a copy; callers take an array snapshot with ToArray.
			/// </summary>
			public List<string> Names() => mNames;
		}
	}

	/// <summary>
	/// Type-erased view of a section entry, so entries of different section types can share one
	/// list and one lookup.
	/// </summary>
	private interface ISectionEntry
	{
		ICurrentValue<RemoteStatusRelaySectionWrapper> GetCurrentValue();
		void ApplyTo(RemoteStatusRelaySectionedStatusWrapper a_sectionedStatus, bool a_shouldApplyStubPolicy);

		Type GetSectionType();
	}

	/// <summary>
	/// Owns one section's current value, the callback its producer reports through, and how the
	/// section is placed into the aggregate.
	/// </summary>
	private sealed class SectionEntry<TSection> : ISectionEntry where TSection : RemoteStatusRelaySectionWrapper, new()
	{
		private readonly Action<RemoteStatusRelaySectionedStatusWrapper, TSection> mAssignSectionToSectionedStatusWrapperAction;
		private readonly Action<Action<TSection>> mGetCurrentSectionIfChangedAction;
		/// <summary>
		/// Starts as null, which the combined stream filters out until the producer reports.
		/// </summary>
		private readonly MutableCurrentValue<TSection> mWrapped = new MutableCurrentValue<TSection>(default(TSection));

		public SectionEntry(Action<RemoteStatusRelaySectionedStatusWrapper, TSection> a_assignSectionToSectionedStatusWrapperAction, Action<Action<TSection>> a_getCurrentSectionIfChangedAction)
		{
			mAssignSectionToSectionedStatusWrapperAction = a_assignSectionToSectionedStatusWrapperAction;
			mGetCurrentSectionIfChangedAction = a_getCurrentSectionIfChangedAction;

			// Each reported section gets the current UTC time and a tag computed from its
			// contents. EntityTag is reset to 0 first, so every computation starts with that field
			// in the same state.
			Action<TSection> actionProvidedToGetCurrentSectionIfChangedAction = (TSection a_changedSection) =>
			{
				a_changedSection.LastUpdatedUtc = DateTime.UtcNow;
				a_changedSection.EntityTag = 0;

				ApplyEntityTagOfSection(a_changedSection);
				mWrapped.Value = a_changedSection;
			};

			// Producers that report synchronously, such as the locale, ban and providers ones, set
			// the value before this constructor returns.
			mGetCurrentSectionIfChangedAction(actionProvidedToGetCurrentSectionIfChangedAction);
		}

		public ICurrentValue<RemoteStatusRelaySectionWrapper> GetCurrentValue() => mWrapped;

		/// <summary>
		/// Updates entity tag on nominated section object.
		/// </summary>
		/// <remarks>
		/// The entity tag relies on the contents of the data and not on the identity of the object.
		/// </remarks>
		private void ApplyEntityTagOfSection(TSection w_stateElement)
		{
			var entityTagData = EntityTaggingExtensions.GetEntityTagInfo(w_stateElement);

			w_stateElement.EntityTag = entityTagData.EntityTag;
		}

		/// <summary>
		/// When stubbing is requested and the section asks for it, the stub replaces the full
		/// section in the aggregate; a null value is passed through unchanged.
		/// </summary>
		public void ApplyTo(RemoteStatusRelaySectionedStatusWrapper a_sectionedStatus, bool a_shouldApplyStubPolicy)
		{
			TSection value = mWrapped.Value;

			if (a_shouldApplyStubPolicy)
			{
				if (value != null && value.ShouldBeStubbed())
				{
					// The cast requires Stub to return an object of the same section type.
					value = (TSection)value.Stub();
				}
			}

			mAssignSectionToSectionedStatusWrapperAction(a_sectionedStatus, value);
		}

		public Type GetSectionType() => typeof(TSection);
	}

	#region Native Code Callouts

	// https://msdn.microsoft.com/en-us/library/windows/desktop/ms724340(v=vs.85).aspx
	[DllImport("kernel32.dll", EntryPoint = "GetNativeSystemInfo")]
	private static extern void GetNativeSystemInfo(ref NativeSystemInfo e);

	#region SYSTEM_INFO Struct

	// https://msdn.microsoft.com/en-us/library/windows/desktop/ms724958(v=vs.85).aspx
	[StructLayout(LayoutKind.Sequential)]
	private struct NativeSystemInfo
	{
		/// <summary>
		/// Holds the native processor architecture code that GetMachineArchitecture switches on.
		/// </summary>
		public short ProcessorArchitecture;
		public short Reserved;
		public int PageSize;
		public IntPtr MinimumApplicationAddress;
		public IntPtr MaximumApplicationAddress;
		public IntPtr ActiveProcessorMask;
		public int NumberOfProcessors;
		public int ProcessorType;
		public int AllocationGranularity;
		public short ProcessorLevel;
		public short ProcessorRevision;
	}

	#endregion

	#region ProcessorArchitecture Enum

	/// <summary>
	/// Values match the Win32 PROCESSOR_ARCHITECTURE constants returned in the native structure.
	/// </summary>
	private enum ProcessorArchitecture
	{
		PROCESSOR_ARCHITECTURE_INTEL = 0,
		PROCESSOR_ARCHITECTURE_ARM = 5,
		PROCESSOR_ARCHITECTURE_IA64 = 6,
		PROCESSOR_ARCHITECTURE_AMD64 = 9,
		PROCESSOR_ARCHITECTURE_ARM64 = 12
	}

	#endregion

	#endregion

	#endregion
}
