/*
 * Gathers the client's remote status as separate typed sections (basic machine info, license,
 * locale, bans, provider list) and keeps a current value for each section plus one combined
 * status. The constructor registers each section with two parts: a setter that places it on the
 * combined status, and an updater that receives a callback. Updaters call that callback at setup
 * and again whenever their source changes, such as local IPs, license info, system time or ban
 * instructions. Each new section value is stamped with a time and an entity tag and then
 * published. Once every section has a value, any change rebuilds the combined status, with
 * stubbing applied, on one event loop thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.Remoting.Services;
using System.Threading;
using Microsoft.Win32;
using NodaTime.TimeZones;
using Obvilin.Client.Core;
using Obvilin.ClientCommon;
using Obvilin.ClientCommon.Core;
using Obvilin.Common;
using Obvilin.ProviderInterface;
using Obvilin.RemoteStatus.Common.Communication;

namespace Obvilin.Client
{
    /// <summary>
    /// Per-section current values are available by type through SectionDeltaValues, and the
    /// assembled status through FullStatusWrapperCurrentValue.
    /// </summary>
    internal class RemoteStatusSectionedValueProvider
    {
        /// <summary>
        /// Managed layout of the Win32 SYSTEM_INFO structure filled by GetNativeSystemInfo; fields
        /// must keep this order and these sizes, since Sequential layout maps them by position onto
        /// the native struct.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct SYSTEM_INFO
        {
            public short wProcessorArchitecture;
            public short wReserved;
            public int dwPageSize;
            public IntPtr lpMinimumApplicationAddress;
            public IntPtr lpMaximumApplicationAddress;
            public IntPtr dwActiveProcessorMask;
            public int dwNumberOfProcessors;
            public int dwProcessorType;
            public int dwAllocationGranularity;
            public short wProcessorLevel;
            public short wProcessorRevision;
        };
        /// <summary>
        /// GetNativeSystemInfo reports the machine's real architecture even when a 32-bit process
        /// runs under WOW64, unlike GetSystemInfo.
        /// </summary>
        [DllImport("kernel32.dll")]
        static extern void GetNativeSystemInfo(ref SYSTEM_INFO lpSystemInfo);

        /// <summary>
        /// Windows codes for wProcessorArchitecture, which GetProcessorArchitecture maps to the
        /// relay's enum.
        /// </summary>
        private const int PROCESSOR_ARCHITECTURE_AMD64 = 9;
        private const int PROCESSOR_ARCHITECTURE_IA64 = 6;
        private const int PROCESSOR_ARCHITECTURE_ARM = 5;
        private const int PROCESSOR_ARCHITECTURE_ARM64 = 12;
        private const int PROCESSOR_ARCHITECTURE_INTEL = 0;

        private readonly Universe _universe;
        private readonly CancellationToken _surroundingsCancellationToken;
        /// <summary>
        /// Cache for exportable settings, filled by MakeExportableSettings when the basic section
        /// is first set up.
        /// </summary>
        private RemoteStatusRelayExportableSettings _exportableSettings = null;

        /// <summary>
        /// Field initializers, including the provider list and dictionary declared further down,
        /// run before this body, so AddProvider can use them here. Each AddProvider call runs its
        /// updater at once, so sections whose updaters call the setter synchronously already have a
        /// value when DoneAddingProviders subscribes.
        /// </summary>
        public RemoteStatusSectionedValueProvider(Universe universe, CancellationToken surroundingsCancellationToken)
        {
            _universe = universe;
            _surroundingsCancellationToken = surroundingsCancellationToken;

            {
                // Basic section: version, host name, OS version, architecture and exportable
                // settings are read once here, and a new section is emitted for every non-null set
                // of local addresses.
                AddProvider(
                    (RemoteStatusRelaySectionedStatusWrapper status, RemoteStatusRelayBasicSectionWrapper section) =>
                    {
                        status.BasicSection = section;
                    },
                    setter =>
                    {
                        var clientVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();
                        var hostNameFQDN = Utilities.GetLocalhostFQDN();
                        var windowsVersion = Environment.OSVersion.Version;
                        var arch = GetProcessorArchitecture();
                        // Reuses the cached settings if present; otherwise builds them, and
                        // MakeExportableSettings stores them in the cache.
                        var exportableSettings = this._exportableSettings ?? this.MakeExportableSettings(_universe);

                        // Null values from LocalIPs are skipped, so the basic section, and with it
                        // the combined status, stays null until a first address set arrives.
                        LocalIPs.CurrentValues.Where(loc => loc != null).Subscribe(currentLocalIPs =>
                        {
                            var ips = currentLocalIPs.AddressesToLocalInterfacesIncludingIPv6.AsEnumerable().Select(a => RemoteStatusRelayIPAddress.Make(a)).ToArray();
                            setter(new RemoteStatusRelayBasicSectionWrapper
                            {
                                ClientVersion = clientVersion,
                                IPAddresses = ips,
                                ServiceName = "ObvilinService",
                                WindowsVersion = windowsVersion.ToString(),
                                WindowsVersionIsServer = WindowsVersion.IsServer,
                                MachineArchitecture = arch,
                                ExportableSettings = exportableSettings,
                                AdditionalSupportedFeatures = new string[] { "ForgiveBlock" }
                            });
                        });
                    });
            }

            // License section: only non-null license info produces a section, so the combined
            // status waits until the license is known.
            AddProvider(
                (RemoteStatusRelaySectionedStatusWrapper status, RemoteStatusRelayLicenseSectionWrapper section) =>
                {
                    status.LicenseSection = section;
                },
                setter =>
                {
                    var currentValue = _universe.RemoteStatusDirectV1LicenseInfo;
                    currentValue.Subscribe(lic =>
                    {
                        if (lic != null)
                        {
                            setter(new RemoteStatusRelayLicenseSectionWrapper
                            {
                                LicenseInfo = lic
                            });
                        }
                    });
                });

            AddProvider(
                (RemoteStatusRelaySectionedStatusWrapper status, RemoteStatusRelayLocaleSectionWrapper section) =>
                {
                    status.LocaleSection = section;
                },
                setter =>
                {
                    // The UTC offset is the local minus the UTC clock in minutes, rounded because
                    // the two reads happen at slightly different instants; for example local 14:30
                    // against UTC 09:00 gives 330. The zone id is the system default looked up
                    // through NodaTime's TZDB source.
                    Action update = () =>
                    {
                        var timeUid = TzdbDateTimeZoneSource.Default.GetSystemDefaultId();
                        setter(new RemoteStatusRelayLocaleSectionWrapper
                        {
                            UTCOffsetInMinutes = (int)Math.Round((DateTime.Now - DateTime.UtcNow).TotalMinutes),
                            TZTimeZoneID = timeUid
                        });
                    };
                    // Re-reads the offset and zone whenever Windows reports a system time change.
                    SystemEvents.TimeChanged += (object sender, EventArgs args) =>
                    {
                        update();
                    };
                    // fire the event right away to set initial values
                    // without this event, if this field is needed to show
                    // immediately, it'll remain null until the time changed
                    // event happens
                    update();
                });

            // Ban section: rebuilt from the full ban list on each BanInstructionsChanged event.
            AddProvider(
                (RemoteStatusRelaySectionedStatusWrapper status, RemoteStatusRelayBanSectionWrapper section) =>
                {
                    status.BanSection = section;
                },
                setter =>
                {
                    Action<BanInstruction[]> update = (BanInstruction[] bans) =>
                    {
                        setter(this.MakeBanInfoWrapper(bans));
                    };
                    _universe.FirewallInstructions.BanInstructionsChanged += (BanInstruction[] ins) =>
                    {
                        update(ins);
                    };
                    // fire the event right away to set initial values
                    // without this event, if this field is needed to show
                    // immediately, it'll remain null until banInstructionsChanged
                    // event happens
                    update(_universe.FirewallInstructions.BanInstructions);
                });

            // Providers section: built once from detector metadata in detector order, with no
            // later updates.
            AddProvider(
                (RemoteStatusRelaySectionedStatusWrapper status, RemoteStatusRelayProvidersSectionWrapper section) =>
                {
                    status.ProvidersSection = section;
                },
                setter =>
                {
                    var providers = AllKnownDetectors.GetAllMetadataInDetectorOrder();
                    var infoList = providers.Select(d => new RemoteStatusRelayProviderInfo
                    {
                        ProviderName = d.DetectorName,
                        FriendlyName = d.FriendlyName,
                        IsMetaDetector = d.IsMetaDetector,
                        IsSystemProvided = d.IsSystemProvided
                    }).ToArray();
                    setter(new RemoteStatusRelayProvidersSectionWrapper
                    {
                        ProvidersInfo = infoList,
                        Count = infoList.Length,
                        LastUpdatedUtc = DateTime.UtcNow
                    });
                });

            // Must stay after every AddProvider call: it subscribes only to providers already in
            // the list.
            DoneAddingProviders();
        }

        /// <summary>
        /// Maps the native architecture code to the relay enum; any code not listed in the switch,
        /// including 6, falls to X86.
        /// </summary>
        public static RemoteStatusRelayMachineArchitecture GetProcessorArchitecture()
        {
            var info = new SYSTEM_INFO();
            GetNativeSystemInfo(ref info);
            switch (info.wProcessorArchitecture)
            {
                case PROCESSOR_ARCHITECTURE_AMD64:
                    return RemoteStatusRelayMachineArchitecture.X64;
                case PROCESSOR_ARCHITECTURE_INTEL:
                    return RemoteStatusRelayMachineArchitecture.X86;
                case PROCESSOR_ARCHITECTURE_ARM:
                    return RemoteStatusRelayMachineArchitecture.ARM32;
                case PROCESSOR_ARCHITECTURE_ARM64:
                    return RemoteStatusRelayMachineArchitecture.ARM64;
                default:
                    return RemoteStatusRelayMachineArchitecture.X86;
            }

        }

        /// <summary>
        /// Types of all registered sections, for callers of the non-generic SectionDeltaValues.
        /// </summary>
        public Type[] SectionTypes
        {
            get
            {
                return _providersByType.Keys.ToArray();
            }
        }

        /// <summary>
        /// The list keeps registration order, which is the order sections are applied to the
        /// combined status, while the dictionary serves lookups by type. Registering the same
        /// section type twice would leave both entries in the list but only the later one in the
        /// dictionary.
        /// </summary>
        private void AddProvider<TSection>(
            Action<RemoteStatusRelaySectionedStatusWrapper, TSection> statusSetter,
            Action<Action<TSection>> valueUpdater)
            where TSection : RemoteStatusRelaySectionWrapper, new()
        {
            var sectionProvider = new SectionProvider<TSection>(statusSetter, valueUpdater);
            _providers.Add(sectionProvider);
            _providersByType[typeof(TSection)] = sectionProvider;
        }

        /// <summary>
        /// Single dedicated thread for combined status rebuilds, so two rebuilds never overlap even
        /// when section updates arrive from different threads.
        /// </summary>
        private readonly EventLoopScheduler _eventLoopScheduler = new EventLoopScheduler();
        /// <summary>
        /// Starts null and stays null until every section has produced a value.
        /// </summary>
        private readonly MutableCurrentValue<RemoteStatusRelaySectionedStatusWrapper> _knownFullStatusMutableCurrentValue =
            new MutableCurrentValue<RemoteStatusRelaySectionedStatusWrapper>(null);
        private List<ISectionProvider> _providers = new List<ISectionProvider>();
        private Dictionary<Type, ISectionProvider> _providersByType = new Dictionary<Type, ISectionProvider>();

        /// <summary>
        /// Non-generic view of SectionProvider, so providers of different section types can share
        /// one list and one dictionary.
        /// </summary>
        private interface ISectionProvider
        {
            ICurrentValue<RemoteStatusRelaySectionWrapper> CurrentSectionValue { get; }
            void SetSection(RemoteStatusRelaySectionedStatusWrapper status, bool stub);
            Type SectionType { get; }
        }
        /// <summary>
        /// Holds the latest value of one section type and places it onto a combined status when
        /// asked.
        /// </summary>
        private class SectionProvider<TSection> : ISectionProvider
            where TSection : RemoteStatusRelaySectionWrapper, new()
        {
            private readonly Action<RemoteStatusRelaySectionedStatusWrapper, TSection> _statusSetter;
            private readonly Action<Action<TSection>> _valueUpdater;
            public ICurrentValue<RemoteStatusRelaySectionWrapper> CurrentSectionValue
            {
                get
                {
                    return _mutableCurrentValue;
                }
            }
            private readonly MutableCurrentValue<TSection> _mutableCurrentValue =
                new MutableCurrentValue<TSection>(null);

            public SectionProvider(
                Action<RemoteStatusRelaySectionedStatusWrapper, TSection> statusSetter,
                Action<Action<TSection>> valueUpdater)
            {
                _statusSetter = statusSetter;
                _valueUpdater = valueUpdater;
                // Hands the updater its setter immediately; the updater may call it here or later
                // from whatever thread its source uses. Each call time-stamps the value, resets
                // EntityTag to 0 so the tag is computed with a fixed tag field rather than a
                // leftover one, stores the computed tag, and only then publishes the value.
                _valueUpdater(newValue =>
                {
                    newValue.LastUpdatedUtc = DateTime.UtcNow;
                    newValue.EntityTag = 0;
                    CalculateAndNoteEntityTag(newValue);
                    _mutableCurrentValue.Value = newValue;
                });
            }

            private void CalculateAndNoteEntityTag(TSection newValue)
            {
                var entityTagInfo = EntityTaggingExtensions.GetEntityTagInfo(newValue);
                newValue.EntityTag = entityTagInfo.EntityTag;
            }

            /// <summary>
            /// With stub set, a value for which ShouldBeStubbed is true is replaced by its Stub()
            /// result, cast back to TSection, while the stored value stays unchanged. A null value
            /// is passed to the setter as null.
            /// </summary>
            public void SetSection(RemoteStatusRelaySectionedStatusWrapper status, bool stub)
            {
                var value = _mutableCurrentValue.Value;

                if (stub)
                {
                    if (value != null && value.ShouldBeStubbed())
                    {
                        value = (TSection)value.Stub();
                    }
                }
                _statusSetter(status, value);
            }

            public Type SectionType
            {
                get { return typeof(TSection); }
            }
        }

        /// <summary>
        /// Uses a fresh lookup for each call, so every ban refers to providers and rules by index
        /// into this section's Providers and Rules arrays. Object initializer members run in
        /// written order, so Bans must stay before Providers and Rules: mapping the bans fills the
        /// lookup, and the lists are copied afterwards. Example: conditions naming providers A, B,
        /// A get indices 0, 1, 0, and Providers becomes [A, B].
        /// </summary>
        private RemoteStatusRelayBanSectionWrapper MakeBanInfoWrapper(BanInstruction[] instructions)
        {
            var providerLookup = new ProviderLookupBuilder();
            return new RemoteStatusRelayBanSectionWrapper
            {
                Count = instructions.Length,
                BanInfo = new RemoteStatusRelayBanInfo()
                {
                    Bans = instructions.Select(
                        i => MakeBanInstruction(i, providerLookup)).ToArray(),
                    Providers = providerLookup.Providers.ToArray(),
                    Rules = providerLookup.Rules.ToArray()
                }                
            };
        }
        private RemoteStatusRelayIPRange MakeIPRange(IPRange insIPRange)
        {            
            return RemoteStatusRelayIPRange.Make(insIPRange);
        }
        /// <summary>
        /// Each condition becomes a provider index, a rule index (-1 for a null rule name) and, for
        /// country blocks, the country code.
        /// </summary>
        private RemoteStatusRelayBanInstruction MakeBanInstruction(BanInstruction ins, ProviderLookupBuilder providerLookupBuilder)
        {
            var conditions = ins.GetConditions()
                .Select(c => new { c.ProviderName, RuleName = c.GetRuleName(), c })
                .Select(n => new RemoteStatusRelayBanInstructionProviderCondition
                {
                    Provider = providerLookupBuilder.GetProviderIndex(n.ProviderName),
                    Rule = providerLookupBuilder.GetRuleIndex(n.RuleName),
                    CountryCodeIfCountryBlock = GetCountryCodeIfCountryBlock(n.c)
                })
                    .ToArray();
            // Forgiving is offered only for a ban that covers exactly one address and did not come
            // from a blacklist.
            bool supportsForgivingBlock =
                ins.Range.CoversSingleAddress && !ins.IsFromBlacklist();
            return new RemoteStatusRelayBanInstruction
            {
                Reportable = ins.IsReportable(),
                FromBlacklist = ins.IsFromBlacklist(),
                EndDateUTC = ins.GetEndDateUTC(),
                FilteredIPRange = MakeIPRange(ins.IPRange),
                ProviderConditions = conditions,
                SupportsForgivingBlock = supportsForgivingBlock
            };
        }
        /// <summary>
        /// Returns a code only for conditions from the CountryMeta provider. It takes the newest
        /// observation of the country meta type and reads its countryCode string field; a missing
        /// observation or field yields null.
        /// </summary>
        private String GetCountryCodeIfCountryBlock(BlockCondition blockCondition)
        {
            var cond = blockCondition.ProviderName == "CountryMeta" ?
                blockCondition : null;
            if (cond != null)
            {
                // most recent to least recent
                var enumerated = cond.GetObservations().OrderByDescending(ro => ro.UTCTimestamp);
                var metaObs = enumerated.FirstOrDefault(o => o.ObservationType == DetectorObservationConstants.CountryMetaObservationType);
                if (metaObs != null)
                {
                    var countryInfo = metaObs.ExtraInfo.GetFieldInfo("countryCode") as DetectorExtraStringFieldInfo;
                    if (countryInfo != null)
                    {
                        var country = metaObs.ExtraInfo[countryInfo];
                        return country;
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// Maps every exportable settings group and its settings to relay form, keeping only keys
        /// and labels, and caches the result in _exportableSettings.
        /// </summary>
        private RemoteStatusRelayExportableSettings MakeExportableSettings(Universe universe)
        {
            var settings = new RemoteStatusRelayExportableSettings
            {
                Groups = universe.ExportableSettingsGroupModels.Select(gr => MakeExportableSettingGroup(gr)).ToArray()
            };
            _exportableSettings = settings;
            return settings;
        }
        private RemoteStatusRelayExportableSettingGroup MakeExportableSettingGroup(ExportableSettingsGroupModel gr)
        {
            return new RemoteStatusRelayExportableSettingGroup
            {
                Key = gr.GroupKey,
                Label = gr.GroupLabel,
                Settings = gr.Settings.Select(setting => MakeExportableSetting(setting)).ToArray()
            };
        }
        private RemoteStatusRelayExportableSetting MakeExportableSetting(ExportableSettingModel setting)
        {
            return new RemoteStatusRelayExportableSetting
            {
                Key = setting.SettingKey,
                Label = setting.SettingLabel
            };
        }
        /// <summary>
        /// Assigns indices to provider names, rule names and info keys in first-seen order, so each
        /// repeated name is sent only once.
        /// </summary>
        private class ProviderLookupBuilder
        {
            private readonly IndexReserver _providerNames;
            private readonly IndexReserver _ruleNames;
            private readonly IndexReserver _infoKeys;
            public int GetProviderIndex(string providerName)
            {
                return _providerNames.GetValueIndex(providerName);
            }
            public int GetRuleIndex(string ruleName)
            {
                return _ruleNames.GetValueIndex(ruleName);
            }
            public int GetInfoKeyIndex(string infoKey)
            {
                return _infoKeys.GetValueIndex(infoKey);
            }
            public List<String> Providers { get { return _providerNames.Values; } }
            public List<String> Rules { get { return _ruleNames.Values; } }
            public List<String> InfoKeys { get { return _infoKeys.Values; } }
            public ProviderLookupBuilder()
            {
                // Provider names get no null allowance; rule names and info keys do, and a null
                // maps to -1.
                _providerNames = new IndexReserver(false);
                _ruleNames = new IndexReserver(true);
                _infoKeys = new IndexReserver(true);
            }
            private class IndexReserver
            {
                private readonly bool _allowNull;
                private Dictionary<String, int> _lookup = new Dictionary<String, int>();
                private List<String> _values = new List<string>();
                /// <summary>
                /// Returns the stored index for a value seen before, otherwise appends the value
                /// and returns its position, so each index equals its position in Values. When null
                /// is not allowed, a null value reaches Dictionary.TryGetValue, which throws
                /// ArgumentNullException.
                /// </summary>
                public int GetValueIndex(string value)
                {
                    if (_allowNull && value == null)
                    {
                        return -1;
                    }
                    int existingIndex;
                    if (_lookup.TryGetValue(value, out existingIndex))
                    {
                        return existingIndex;
                    }
                    _values.Add(value);
                    var index = _values.Count - 1;
                    _lookup[value] = index;
                    return index;
                }
                /// <summary>
                /// Exposes the live list, not a copy; MakeBanInfoWrapper takes its snapshot with
                /// ToArray.
                /// </summary>
                public List<String> Values { get { return _values; } }
                public IndexReserver(bool allowNull)
                {
                    _allowNull = allowNull;
                }
            }
        }
        /// <summary>
        /// The downcast works because the value stored for a section type is the
        /// MutableCurrentValue of that same type, created by SectionProvider&lt;TSection&gt;.
        /// </summary>
        public ICurrentValue<TSection> SectionDeltaValues<TSection>()
            where TSection : RemoteStatusRelaySectionWrapper, new()
        {
            var sectionProvider = _providersByType.GetOrDefault(typeof(TSection));
            var typedSectionProvider = (ICurrentValue<TSection>)sectionProvider.CurrentSectionValue;
            return typedSectionProvider;
        }
        /// <summary>
        /// Untyped variant for callers that hold a Type, such as one taken from SectionTypes.
        /// </summary>
        public ICurrentValue<RemoteStatusRelaySectionWrapper> SectionDeltaValues(Type type)
        {
            var sectionProvider = _providersByType.GetOrDefault(type);
            var typedSectionProvider = sectionProvider.CurrentSectionValue;
            return typedSectionProvider;
        }
        /// <summary>
        /// Combined status with stubbed sections; null until all sections have values.
        /// </summary>
        public ICurrentValue<RemoteStatusRelaySectionedStatusWrapper> FullStatusWrapperCurrentValue
        {
            get
            {
                return _knownFullStatusMutableCurrentValue;
            }
        }
        /// <summary>
        /// CombineLatest over every section's current value emits whenever any section changes, and
        /// the filter drops emissions while any section is null. Each emission that passes builds a
        /// new status object instead of changing the published one, applies each provider's stored
        /// value with stubbing, and publishes the result. The emitted list itself is not read; each
        /// provider supplies its own latest value.
        /// </summary>
        private void DoneAddingProviders()
        {
            var completeSections = _providers.
                Select(p => p.CurrentSectionValue).
                CombineLatest().
                Where(sections => sections.All(section => section != null));

            completeSections.ObserveOn(_eventLoopScheduler).Subscribe((IList<RemoteStatusRelaySectionWrapper> obs) =>
            {
                var fullStatus = new RemoteStatusRelaySectionedStatusWrapper();
                foreach (var provider in _providers)
                {
                    provider.SetSection(fullStatus, stub: true);
                }

                _knownFullStatusMutableCurrentValue.Value = fullStatus;
            });
        }
    }
}
