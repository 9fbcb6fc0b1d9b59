/*
 * Holds a fixed set of console settings. Each setting is backed by a typed wrapper that reads and
 * writes one key in an AppDataStore and keeps a copy of the value in memory. The constructor
 * builds every wrapper, keeps them in one list and calls Read on each, so the in-memory values
 * reflect the database before any property is used. Each public property's getter reads from its
 * wrapper, and its setter writes to the database first and then updates memory; a companion
 * property ending in Values exposes the wrapper's ICurrentValue object. Booleans and byte arrays
 * use the store's own calls, string sets are stored as tab-joined strings, and timestamps are
 * stored as round-trip formatted strings.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Globalization;
using Obvilin.Service.Shared;
using static Obvilin.Console.Common.SimpleSettings;

namespace Obvilin.Console.Common
{
    /// <summary>
    /// A simplistic collection of settings that is persisted in the local database and has type safety build-in.
    /// </summary>
    internal class SimpleSettings
    {
        // Shortcuts:
        private readonly AppDataStore _consoleLocalDatabase;
        /// <summary>
        /// Every wrapper built by BuildSettingsValues, in the order listed there. The constructor
        /// walks this list once to call Read, so a setting missing from that list is never loaded
        /// from the store.
        /// </summary>
        private readonly IReadOnlyList<SettingsValue> _values;

        // All settings keys in one place:
        internal static class SettingsKeys
        {
            /// <summary>
            /// The kind and default in each attribute match the wrapper class and default given for
            /// the same key in BuildSettingsValues. String, StringSet, ByteArray and Timestamp keys
            /// get null here, and Boolean keys get false.
            /// </summary>
            [SettingDefinition(SettingKind.String, null)]
            public const string RememberedAccountPairKey = "RememberedAccountPairKey";
            [SettingDefinition(SettingKind.Boolean, false)]
            public const string LicenseNetworkIsolatedModeKey = "LicenseNetworkIsolatedModeKey";
            [SettingDefinition(SettingKind.Boolean, false)]
            public const string TimeUseSystemFormatKey = "TimeUseSystemFormatKey";
            [SettingDefinition(SettingKind.String, null)]
            public const string TimeTimeZoneToShowKey = "TimeTimeZoneToShowKey";

            [SettingDefinition(SettingKind.String, null)]
            public const string TemporaryTestAccessLogSaveKey = "TemporaryTestAccessLogSaveKey";
            [SettingDefinition(SettingKind.String, null)]
            public const string UIThemeKey = "UIThemeKey";

            /// <summary>
            /// Declared with a null default, yet StringSetSettingsValue starts from an empty set
            /// and reads a missing value back as an empty set rather than null.
            /// </summary>
            [SettingDefinition(SettingKind.StringSet, null)]
            public const string UIExpandedLicenseGroupIDsKey = "UIExpandedLicenseGroupIDsKey";
            [SettingDefinition(SettingKind.Boolean, false)]
            public const string UseProductionEnvironmentKey = "UseProductionEnvironmentKey";
            [SettingDefinition(SettingKind.StringSet, null)]
            public const string PendingCreatedAccountActivationsKey = "PendingCreatedAccountActivationsKey";
            [SettingDefinition(SettingKind.StringSet, null)]
            public const string LoggingFlagsKey = "LoggingFlagsKey";
            [SettingDefinition(SettingKind.StringSet, null)]
            public const string EndpointsToAutoOpenKey = "EndpointsToAutoOpenKey";

            /// <summary>
            /// The certificate bytes and their fetch time are independent keys, and each setter
            /// persists only its own value.
            /// </summary>
            [SettingDefinition(SettingKind.ByteArray, null)]
            public const string KnownCACertificatesDataKey = "KnownCACertificatesDataKey";
            [SettingDefinition(SettingKind.Timestamp, null)]
            public const string KnownCACertificatesDataFetchedKey = "KnownCACertificatesDataFetchedKey";

            [SettingDefinition(SettingKind.Boolean, false)]
            public const string HasUsedPreparePreviewVersionKey = "HasUsedPreparePreviewVersionKey";

            [SettingDefinition(SettingKind.String, null)]
            public const string NodeNameDisplayModeKey = "NodeNameDisplayModeKey";
        }

        // The values:
        private StringSettingsValueNullableDefault _rememberedAccountPair;
        private BooleanSettingsValue _licenseNetworkIsolatedMode;
        private BooleanSettingsValue _timeUseSystemFormat;
        private StringSettingsValueNullableDefault _timeTimeZoneToShow;

        private StringSettingsValueNullableDefault _temporaryTestAccessLogSave;
        private StringSettingsValueNullableDefault _uITheme;

        private StringSetSettingsValue _uIExpandedLicenseGroupIDs;
        private BooleanSettingsValue _useProductionEnvironment;
        private StringSetSettingsValue _pendingCreatedAccountActivations;
        private StringSetSettingsValue _loggingFlags;
        private StringSetSettingsValue _endpointsToAutoOpen;

        private ByteArraySettingsValueNullableDefault _knownCACertificatesData;
        private TimestampUTCSettingsValueNullableDefault _knownCACertificatesDataFetched;

        // Console:
        private BooleanSettingsValue _hasUsedPreparePreviewVersion;
        private StringSettingsValueNullableDefault _nodeNameDisplayMode;


        /// <summary>
        /// Construction reads every key immediately, so any failure from the store surfaces here
        /// rather than on the first property access.
        /// </summary>
        public SimpleSettings(AppDataStore consoleLocalDatabase)
        {
            // Must be assigned before BuildSettingsValues runs, because every wrapper captures
            // this field when it is created; swapping the order would hand each wrapper a null
            // store.
            _consoleLocalDatabase = consoleLocalDatabase;

            // Collect all settings so we can read them in one go:
            _values = BuildSettingsValues();

            // Read the values immediately whilst setting up this class:
            foreach (SettingsValue value in _values)
                value.Read();
        }

        /// <summary>
        /// Each entry is an assignment expression, so building the list also fills the matching
        /// private field. The list and the fields then refer to the same wrapper objects, and Read
        /// through the list updates what the properties see.
        /// </summary>
        private List<SettingsValue> BuildSettingsValues()
        {
            return new List<SettingsValue>()
            {
                (_rememberedAccountPair = new StringSettingsValueNullableDefault(_consoleLocalDatabase, SettingsKeys.RememberedAccountPairKey)),
                (_licenseNetworkIsolatedMode = new BooleanSettingsValue(_consoleLocalDatabase, SettingsKeys.LicenseNetworkIsolatedModeKey, false)),
                (_timeUseSystemFormat = new BooleanSettingsValue(_consoleLocalDatabase, SettingsKeys.TimeUseSystemFormatKey, false)),
                (_timeTimeZoneToShow = new StringSettingsValueNullableDefault(_consoleLocalDatabase, SettingsKeys.TimeTimeZoneToShowKey)),

                (_temporaryTestAccessLogSave = new StringSettingsValueNullableDefault(_consoleLocalDatabase, SettingsKeys.TemporaryTestAccessLogSaveKey)),
                (_uITheme = new StringSettingsValueNullableDefault(_consoleLocalDatabase, SettingsKeys.UIThemeKey)),

                (_uIExpandedLicenseGroupIDs = new StringSetSettingsValue(_consoleLocalDatabase, SettingsKeys.UIExpandedLicenseGroupIDsKey)),
                (_useProductionEnvironment = new BooleanSettingsValue(_consoleLocalDatabase, SettingsKeys.UseProductionEnvironmentKey, false)),
                (_pendingCreatedAccountActivations = new StringSetSettingsValue(_consoleLocalDatabase, SettingsKeys.PendingCreatedAccountActivationsKey)),
                (_loggingFlags = new StringSetSettingsValue(_consoleLocalDatabase, SettingsKeys.LoggingFlagsKey)),
                (_endpointsToAutoOpen = new StringSetSettingsValue(_consoleLocalDatabase, SettingsKeys.EndpointsToAutoOpenKey)),

                (_knownCACertificatesData = new ByteArraySettingsValueNullableDefault(_consoleLocalDatabase, SettingsKeys.KnownCACertificatesDataKey)),
                (_knownCACertificatesDataFetched = new TimestampUTCSettingsValueNullableDefault(_consoleLocalDatabase, SettingsKeys.KnownCACertificatesDataFetchedKey)),

                (_hasUsedPreparePreviewVersion = new BooleanSettingsValue(_consoleLocalDatabase, SettingsKeys.HasUsedPreparePreviewVersionKey, false)),
                (_nodeNameDisplayMode = new StringSettingsValueNullableDefault(_consoleLocalDatabase, SettingsKeys.NodeNameDisplayModeKey)),
            };
        }

        /// <summary>
        /// Example: This is a simple string value, and if it is not set, the default value of null will be used!
        /// </summary>
        public string? RememberedAccountPair
        {
            // The first Value is the wrapper's ICurrentValue object and the second reads the
            // setting from it; every property below follows the same two-step pattern.
            get => _rememberedAccountPair.Value.Value;
            // Persists through the wrapper and then updates its in-memory copy. For this string
            // wrapper a null is replaced by the wrapper's default, which is also null, so null is
            // written as null.
            set => _rememberedAccountPair.Update(value);
        }
        /// <summary>
        /// Returns the wrapper's ICurrentValue object itself rather than the value read from it.
        /// </summary>
        public ICurrentValue<string?> RememberedAccountPairValues => _rememberedAccountPair.Value;

        public bool LicenseNetworkIsolatedMode
        {
            get => _licenseNetworkIsolatedMode.Value.Value;
            set => _licenseNetworkIsolatedMode.Update(value);
        }
        public ICurrentValue<bool> LicenseNetworkIsolatedModeValues => _licenseNetworkIsolatedMode.Value;

        public bool TimeUseSystemFormat
        {
            get => _timeUseSystemFormat.Value.Value;
            set => _timeUseSystemFormat.Update(value);
        }
        public ICurrentValue<bool> TimeUseSystemFormatValues => _timeUseSystemFormat.Value;

        public string? TimeTimeZoneToShow
        {
            get => _timeTimeZoneToShow.Value.Value;
            set => _timeTimeZoneToShow.Update(value);
        }
        public ICurrentValue<string?> TimeTimeZoneToShowValues => _timeTimeZoneToShow.Value;

        // Temporary Test Access:

        public string? TemporaryTestAccessLogSave
        {
            get => _temporaryTestAccessLogSave.Value.Value;
            set => _temporaryTestAccessLogSave.Update(value);
        }
        public ICurrentValue<string?> TemporaryTestAccessLogSaveValues => _temporaryTestAccessLogSave.Value;


        // UI:

        public string? UITheme
        {
            get => _uITheme.Value.Value;
            set => _uITheme.Update(value);
        }
        public ICurrentValue<string?> UIThemeValues => _uITheme.Value;

        /// <summary>
        /// Assigning a set replaces the stored set as a whole. To add an entry, read the set, call
        /// Add on the immutable set and assign the result back; Add returns a new set, so calling
        /// it alone persists nothing.
        /// </summary>
        public ImmutableHashSet<string> UIExpandedLicenseGroupIDs
        {
            get => _uIExpandedLicenseGroupIDs.Value.Value;
            set => _uIExpandedLicenseGroupIDs.Update(value);
        }
        public ICurrentValue<ImmutableHashSet<string>> UIExpandedLicenseGroupIDsValues => _uIExpandedLicenseGroupIDs.Value;


        // Advanced Settings:

        public bool UseProductionEnvironment
        {
            get => _useProductionEnvironment.Value.Value;
            set => _useProductionEnvironment.Update(value);
        }
        public ICurrentValue<bool> UseProductionEnvironmentValues => _useProductionEnvironment.Value;

        public ImmutableHashSet<string> PendingCreatedAccountActivations
        {
            get => _pendingCreatedAccountActivations.Value.Value;
            set => _pendingCreatedAccountActivations.Update(value);
        }
        public ICurrentValue<ImmutableHashSet<string>> PendingCreatedAccountActivationsValues => _pendingCreatedAccountActivations.Value;

        public ImmutableHashSet<string> LoggingFlags
        {
            get => _loggingFlags.Value.Value;
            set => _loggingFlags.Update(value);
        }
        public ICurrentValue<ImmutableHashSet<string>> LoggingFlagsValues => _loggingFlags.Value;

        public ImmutableHashSet<string> EndpointsToAutoOpen
        {
            get => _endpointsToAutoOpen.Value.Value;
            set => _endpointsToAutoOpen.Update(value);
        }
        public ICurrentValue<ImmutableHashSet<string>> EndpointsToAutoOpenValues => _endpointsToAutoOpen.Value;


        // Certificates:

        public byte[]? KnownCACertificatesData
        {
            // Unlike the string setters, assigning null here passes null straight to the store,
            // because ByteArraySettingsValueNullableDefault.Update does not substitute its
            // default.
            get => _knownCACertificatesData.Value.Value;
            set => _knownCACertificatesData.Update(value);
        }
        public ICurrentValue<byte[]?> KnownCACertificatesDataValues => _knownCACertificatesData.Value;

        /// <summary>
        /// Stored as a round-trip string. If the stored text cannot be parsed, this property reads
        /// null after the next construction.
        /// </summary>
        public DateTime? KnownCACertificatesDataFetched
        {
            get => _knownCACertificatesDataFetched.Value.Value;
            set => _knownCACertificatesDataFetched.Update(value);
        }
        public ICurrentValue<DateTime?> KnownCACertificatesDataFetchedValues => _knownCACertificatesDataFetched.Value;


        // Main View Settings:

        public bool HasUsedPreparePreviewVersion
        {
            get => _hasUsedPreparePreviewVersion.Value.Value;
            set => _hasUsedPreparePreviewVersion.Update(value);
        }
        public ICurrentValue<bool> HasUsedPreparePreviewVersionValues => _hasUsedPreparePreviewVersion.Value;

        public string? NodeNameDisplayMode
        {
            get => _nodeNameDisplayMode.Value.Value;
            set => _nodeNameDisplayMode.Update(value);
        }
        public ICurrentValue<string?> NodeNameDisplayModeValues => _nodeNameDisplayMode.Value;

        /// <summary>
        /// Common base that lets the constructor call Read on every wrapper through one list. The
        /// typed Value and Update members live on each subclass.
        /// </summary>
        abstract class SettingsValue
        {
            /// <summary>
            /// Reads from the database, or uses a default value if it doesn't exist.
            /// </summary>
            public abstract void Read();
        }

        /// <summary>
        /// Uses the store's own boolean calls, so no text conversion is involved. The in-memory
        /// value holds the default until Read runs.
        /// </summary>
        class BooleanSettingsValue : SettingsValue
        {
            private readonly AppDataStore _db;
            private readonly string _key;
            private readonly bool _defaultValue;

            private readonly MutableCurrentValue<bool> _currentValue;

            public BooleanSettingsValue(AppDataStore db, string key, bool defaultValue)
            {
                _db = db;
                _key = key;
                _defaultValue = defaultValue;

                _currentValue = new MutableCurrentValue<bool>(defaultValue, null);
            }

            public override void Read()
            {
                // GetBoolSetting is given the default, so a key missing from the store yields
                // false for every boolean registered in this class.
                bool value = _db.GetBoolSetting(_key, _defaultValue);
                _currentValue.Update(value);
            }

            public ICurrentValue<bool> Value => _currentValue.CurrentValue;

            public void Update(bool newValue)
            {
                // The store is written before the in-memory value, so if SetBoolSetting throws,
                // the property keeps reporting the old value. Every wrapper's Update follows this
                // order.
                _db.SetBoolSetting(_key, newValue);
                _currentValue.Update(newValue);
            }
        }

        /// <summary>
        /// Byte arrays use dedicated store calls. The array reference passed in is handed to the
        /// store and kept in memory as given, with no copy made here.
        /// </summary>
        class ByteArraySettingsValueNullableDefault : SettingsValue
        {
            private readonly AppDataStore _db;
            private readonly string _key;
            private readonly byte[]? _defaultValue;

            private readonly MutableCurrentValue<byte[]?> _currentValue;

            public ByteArraySettingsValueNullableDefault(AppDataStore db, string key, byte[]? defaultValue = null)
            {
                _db = db;
                _key = key;
                _defaultValue = defaultValue;

                _currentValue = new MutableCurrentValue<byte[]?>(defaultValue, null);
            }

            public override void Read()
            {
                // A missing key yields the default, which for the one registered byte setting is
                // null.
                byte[]? value = _db.GetBytesSetting(_key, _defaultValue);
                _currentValue.Update(value);
            }

            public ICurrentValue<byte[]?> Value => _currentValue.CurrentValue;

            public void Update(byte[]? newValue)
            {
                _db.SetBytesSetting(_key, newValue);
                _currentValue.Update(newValue);
            }
        }

        /// <summary>
        /// Keeps a set of strings as a single tab-separated string under one key. Read rebuilds a
        /// hash set, so order is not kept and duplicates collapse: stored text a, tab, b, tab, a
        /// reads back as a two-entry set.
        /// </summary>
        class StringSetSettingsValue : SettingsValue
        {
            private readonly AppDataStore _db;
            private readonly string _key;

            private readonly MutableCurrentValue<ImmutableHashSet<string>> _currentValue;

            public StringSetSettingsValue(AppDataStore db, string key)
            {
                _db = db;
                _key = key;

                // Starts as an empty set rather than null, so the set properties return a set even
                // before Read.
                _currentValue = new MutableCurrentValue<ImmutableHashSet<string>>(ImmutableHashSet<string>.Empty, null);
            }

            public override void Read()
            {
                // An empty or missing value reads back as an empty set. A set containing a
                // tab-bearing string would also be split into several entries on the next read.
                string storedValue = _db.GetStringSetting(_key, string.Empty) ?? string.Empty;
                // The length check matters because splitting an empty string yields one empty
                // piece, which would produce a set holding a single empty entry instead of an
                // empty set.
                ImmutableHashSet<string> value = storedValue.Length == 0
                    ? ImmutableHashSet<string>.Empty
                    : ImmutableHashSet.CreateRange(storedValue.Split('\t'));
                _currentValue.Update(value);
            }

            public ICurrentValue<ImmutableHashSet<string>> Value => _currentValue.CurrentValue;

            public void Update(ImmutableHashSet<string> newValue)
            {
                // Entries are joined with a tab and no escaping, so any entry containing a tab
                // comes back as separate entries after a restart. An empty set is stored as an
                // empty string, which reads back as an empty set.
                string valueForDatabase = string.Join('\t', newValue);
                // A null set makes string.Join throw before this line, so neither the store nor
                // memory changes.
                _db.SetStringSetting(_key, valueForDatabase);
                _currentValue.Update(newValue);
            }
        }

        /// <summary>
        /// Plain nullable string setting. Every instance here uses the null default, so a missing
        /// key reads as null.
        /// </summary>
        class StringSettingsValueNullableDefault : SettingsValue
        {
            private readonly AppDataStore _db;
            private readonly string _key;
            private readonly string? _defaultValue;

            private readonly MutableCurrentValue<string?> _currentValue;

            public StringSettingsValueNullableDefault(AppDataStore db, string key, string? defaultValue = null)
            {
                _db = db;
                _key = key;
                _defaultValue = defaultValue;

                _currentValue = new MutableCurrentValue<string?>(defaultValue, null);
            }

            public override void Read()
            {
                string? value = _db.GetStringSetting(_key, _defaultValue);
                _currentValue.Update(value);
            }

            public ICurrentValue<string?> Value => _currentValue.CurrentValue;

            public void Update(string? newValue)
            {
                // Substitutes the default for null. With the null default used by every string
                // setting here this changes nothing, but a non-null default would make assigning
                // null restore that default both in the store and in memory.
                string? valueForDatabase = newValue ?? _defaultValue;
                _db.SetStringSetting(_key, valueForDatabase);
                // Memory gets the substituted value rather than newValue, so the property reads
                // back exactly what was stored.
                _currentValue.Update(valueForDatabase);
            }
        }


        /// <summary>
        /// Nullable timestamp stored as text through the string calls. The code keeps whatever
        /// DateTimeKind the assigned value carries, and the "o" format together with RoundtripKind
        /// parsing carries that kind through storage.
        /// </summary>
        class TimestampUTCSettingsValueNullableDefault : SettingsValue
        {
            private readonly AppDataStore _db;
            private readonly string _key;
            private readonly DateTime? _defaultValue;

            private readonly MutableCurrentValue<DateTime?> _currentValue;

            public TimestampUTCSettingsValueNullableDefault(AppDataStore db, string key, DateTime? defaultValue = null)
            {
                _db = db;
                _key = key;
                _defaultValue = defaultValue;

                _currentValue = new MutableCurrentValue<DateTime?>(defaultValue, null);
            }

            public override void Read()
            {
                // Passes null as the store default so that a missing key can be detected and
                // routed to _defaultValue below.
                string? valueString = _db.GetStringSetting(_key, null);
                // RoundtripKind restores the kind encoded by the "o" format. Text ending in Z
                // parses as a Utc value, text with an offset as Local, and text with neither as
                // Unspecified.
                if (valueString != null
                    && DateTime.TryParse(valueString, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out DateTime parsedValue))
                {
                    _currentValue.Update(parsedValue);
                }
                else
                {
                    // Reached for a missing key and also for text that does not parse, so
                    // unreadable text reads as the default, which is null here.
                    _currentValue.Update(_defaultValue);
                }
            }

            public ICurrentValue<DateTime?> Value => _currentValue.CurrentValue;

            public void Update(DateTime? newValue)
            {
                DateTime? valueForDatabase = newValue ?? _defaultValue;
                // The "o" format writes the full round-trip form, including fractional ticks and
                // the kind marker, which matches the RoundtripKind parse in Read. A null value is
                // passed to the store as null.
                string? valueForDatabaseString = valueForDatabase?.ToString("o");
                _db.SetStringSetting(_key, valueForDatabaseString);
                _currentValue.Update(valueForDatabase);
            }
        }

    }
}
