/*
 * Keeps an in-memory cache of typed settings loaded from the local database's Settings table, with
 * typed properties that read from the caches and write through to the database. Each write
 * replaces the key's row, updates this instance's cache, and then raises a change on a
 * process-wide static bus. Other instances in the process copy the value from that bus, and the
 * bus also publishes a SettingValueChange service event. Received SettingValueChange events only
 * mark a key as invalidated, so the next read of that key reloads it from the database.
 * BootChangeBus must run before any instance is constructed, because the constructors subscribe to
 * the bus and may write to it.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.ServiceModel;
using System.Threading;
using System.Xml.Linq;
using Obvilin.ClientCommon;
using Obvilin.Client.LocalDatabase;
using Obvilin.Client.Repository;
using Obvilin.ClientCommon.Core;
using Obvilin.ProviderInterface;
using NotifyIcon = System.Windows.Forms.NotifyIcon;

namespace Obvilin.Client.Core {
	[SuppressMessage("ReSharper", "InconsistentNaming")]
	public partial class SettingsLive {
		/// <summary>
		/// Shared by all instances and updated only through Interlocked, so concurrent loads from
		/// several instances add up without losing counts.
		/// </summary>
		static long _totalSettingsLoadingTicks = 0;
		static int _totalSettingsLoads = 0;

		/// <summary>
		/// Identifies this instance as the source of its own writes, so the bus handlers in
		/// HookChangeBus can skip the echo of a change this instance has already applied to its
		/// cache.
		/// </summary>
		readonly Guid _settingsInstanceID = Guid.NewGuid();
		/// <summary>
		/// Static and null until BootChangeBus runs; Store and HookChangeBus dereference it without
		/// a check.
		/// </summary>
		private static SettingsLiveChangeBus _changeBus;

		/// <summary>
		/// One change as carried on the bus: the setting key, the new value (null means the key was
		/// cleared), and the ID of the instance that wrote it.
		/// </summary>
		internal struct NewValue<T> {
			private readonly string _key;
			private readonly T _value;
			private readonly Guid _settingsSource;
			public Guid SettingsSource { get { return _settingsSource; } }
			public NewValue(string key, T value, Guid settingsSource) {
				_key = key;
				_value = value;
				_settingsSource = settingsSource;
			}
			public string Key { get { return _key; } }
			public T Value { get { return _value; } }
		}

		/// <summary>
		/// Fans writes out to every instance in the process through one Subject per value type.
		/// Each write is also announced as a service event. Subjects call their subscribers
		/// synchronously, on the thread that called ChangedX.
		/// </summary>
		internal class SettingsLiveChangeBus {
			readonly Subject<NewValue<int?>> _intChanges = new Subject<NewValue<int?>>();
			readonly Subject<NewValue<bool?>> _boolChanges = new Subject<NewValue<bool?>>();
			readonly Subject<NewValue<string>> _stringChanges = new Subject<NewValue<string>>();
			readonly Subject<NewValue<DateTime?>> _dateTimeChanges = new Subject<NewValue<DateTime?>>();
			/// <summary>
			/// Carries only keys, not values. Subscribers must go back to the database to learn the
			/// new value.
			/// </summary>
			readonly Subject<string> _invalidations = new Subject<string>();
			private readonly Universe _universe;

			public IObservable<string> Invalidations {
				get { return _invalidations; }
			}

			public SettingsLiveChangeBus(Universe universe) {
				_universe = universe;
				// Subscribes with an empty string array as the last argument, so this handler
				// receives the SettingValueChange events that the events subscriber delivers.
				_universe.ServiceEventsSubscriber.SubscribeToEvent(HandleSubscribedInvalidations, "SettingValueChange", new string[0]);
			}

			/// <summary>
			/// Ignores events of other types in the batch and emits one invalidation per matching
			/// event. The order follows the array.
			/// </summary>
			void HandleSubscribedInvalidations(ServiceEvent[] obj) {
				foreach (var invalidationEvent in obj.OfType<SettingValueChangeServiceEvent>()) {
					_invalidations.OnNext(invalidationEvent.InvalidatedSettingKey);
				}
			}

			public IObservable<NewValue<int?>> IntChanges { get { return _intChanges; } }
			public IObservable<NewValue<bool?>> BoolChanges { get { return _boolChanges; } }
			public IObservable<NewValue<string>> StringChanges { get { return _stringChanges; } }
			public IObservable<NewValue<DateTime?>> DateTimeChanges { get { return _dateTimeChanges; } }

			public void ChangedInt(string key, int? newValue, Guid settingsSource) {
				_intChanges.OnNext(new NewValue<int?>(key, newValue, settingsSource));
				AnnounceChangedKey(key, settingsSource);
			}

			/// <summary>
			/// Sends only the key, never the value, so receivers have to reload the value from the
			/// database.
			/// </summary>
			private void AnnounceChangedKey(string key, Guid settingsSource) {
				_universe.ServiceEventsPublisher.SendEvent(new SettingValueChangeServiceEvent(key), false);
			}

			public void ChangedBool(string key, bool? newValue, Guid settingsSource) {
				_boolChanges.OnNext(new NewValue<bool?>(key, newValue, settingsSource));
				AnnounceChangedKey(key, settingsSource);
			}

			public void ChangedDateTime(string key, DateTime? newValue, Guid settingsSource) {
				_dateTimeChanges.OnNext(new NewValue<DateTime?>(key, newValue, settingsSource));
				AnnounceChangedKey(key, settingsSource);
			}

			public void ChangedString(string key, string newValue, Guid settingsSource) {
				_stringChanges.OnNext(new NewValue<string>(key, newValue, settingsSource));
				AnnounceChangedKey(key, settingsSource);
			}
		}

		/// <summary>
		/// Must be called once before constructing any SettingsLive. Calling it again replaces the
		/// bus, and instances hooked to the old bus no longer see changes written through the new
		/// one.
		/// </summary>
		public static void BootChangeBus(Universe universe) {
			_changeBus = new SettingsLiveChangeBus(universe);
		}

		/// <summary>
		/// Per-type caches keyed by setting name. A key is absent when it has no row, has a null
		/// value, or has a value that could not be parsed for its type.
		/// </summary>
		readonly Dictionary<string, int> _ints = new Dictionary<string, int>();
		readonly Dictionary<string, bool> _bools = new Dictionary<string, bool>();
		readonly Dictionary<string, string> _strings = new Dictionary<string, string>();
		readonly Dictionary<string, DateTime> _dates = new Dictionary<string, DateTime>();
		readonly HashSet<string> _dbOps = new HashSet<string>(); // SettingName/DBServiceOperation
		private readonly RepositoryFactory _repositoryFactory;
		/// <summary>
		/// True only for the constructor that takes an existing context; WithDB then reuses that
		/// context instead of disposing it.
		/// </summary>
		private readonly bool _avoidDispose;
		/// <summary>
		/// One static scheduler shared by all instances, so invalidation marks from every instance
		/// are applied on a single background thread.
		/// </summary>
		private static readonly EventLoopScheduler _eventLoopScheduler = new EventLoopScheduler();
		/// <summary>
		/// Type names are written to the Type column as text by ToString and parsed back in
		/// UpdateSingleKey. Because Enum.TryParse also accepts numeric strings, a stored "10" reads
		/// as DBServiceOperation. UpdateSingleKey has no case for StringSet, so rows of that type
		/// are ignored.
		/// </summary>
		internal enum SettingsType {
			Int,
			Bool,
			String,
			DateTime,
			StringSet,
			DBServiceOperation = 10,
		}
		/// <summary>
		/// Filled from the event-loop thread and read on reader threads, so every access goes
		/// through its lock.
		/// </summary>
		readonly HashSet<string> _invalidatedKeys = new HashSet<string>();

		/// <summary>
		/// Each property reads its cache through a typed Read method and supplies its default with
		/// ??. For example, an unset RemoteStatusEnabled reads as false.
		/// </summary>
		[SettingProperty]
		public bool RemoteStatusEnabled { get { return ReadBool("RemoteStatusEnabled") ?? false; } set { Store("RemoteStatusEnabled", value); } }
		[SettingProperty]
		public string RemoteStatusEstablishedCertificateThumbprint { get { return ReadString("RemoteStatusEstablishedCertificateThumbprint"); } set { Store("RemoteStatusEstablishedCertificateThumbprint", value); } }
		[SettingProperty]
		public string RemoteStatusConnectedAuthority { get { return ReadString("RemoteStatusConnectedAuthority"); } set { Store("RemoteStatusConnectedAuthority", value); } }
		[SettingProperty]
		public string RemoteStatusStateVersion { get { return ReadString("RemoteStatusStateVersion"); } set { Store("RemoteStatusStateVersion", value); } }

		[SettingProperty]
		public string LatestSynchronizedSettingsFile { get { return ReadString("LatestSynchronizedSettingsFile"); } set { Store("LatestSynchronizedSettingsFile", value); } }

		/// <summary>
		/// Unlike the other flags, this one defaults to true when it has no stored value.
		/// </summary>
		[SettingProperty]
		public bool ShowAllEventsInMainWindow { get { return ReadBool("ShowAllEventsInMainWindow") ?? true; } set { Store("ShowAllEventsInMainWindow", value); } }

		[SettingProperty]
		public bool HideGlobalBlacklistEventsInMainWindow { get { return ReadBool("HideGlobalBlacklistEventsInMainWindow") ?? false; } set { Store("HideGlobalBlacklistEventsInMainWindow", value); } }

		[SettingProperty]
		public bool HideLocalBlacklistEventsInMainWindow { get { return ReadBool("HideLocalBlacklistEventsInMainWindow") ?? false; } set { Store("HideLocalBlacklistEventsInMainWindow", value); } }

		[SettingProperty]
		public bool HideCountryRuleBlockEventsInMainWindow { get { return ReadBool("HideCountryRuleBlockEventsInMainWindow") ?? false; } set { Store("HideCountryRuleBlockEventsInMainWindow", value); } }

		#region SMTP Settings

		/// <summary>
		/// When no port is stored, the getter returns 25, so code that checks for a port of 0 only
		/// sees 0 when 0 was stored explicitly.
		/// </summary>
		[SettingProperty, ExportableSetting(SettingsGrouping.SMTPSettings)]
		public int SMTPPort { get { return ReadInt("SMTPPort") ?? 25; } set { Store("SMTPPort", value); } }
		
		[SettingProperty, ExportableSetting(SettingsGrouping.SMTPSettings)]
		public string SMTPHost { get { return ReadString("SMTPHost"); } set { Store("SMTPHost", value); } }

		[SettingProperty, ExportableSetting(SettingsGrouping.SMTPSettings)]
		public string SMTPUsername { get { return ReadString("SMTPUsername"); } set { Store("SMTPUsername", value); } }

		[SettingProperty]
		public string SMTPPassword { get { return ReadString("SMTPPassword"); } set { Store("SMTPPassword", value); } }

		[SettingProperty, ExportableSetting(SettingsGrouping.SMTPSettings)]
		public string SMTPPasswordEncrypted { get { return ReadString("SMTPPasswordEncrypted"); } set { Store("SMTPPasswordEncrypted", value); } }

		[SettingProperty, ExportableSetting(SettingsGrouping.SMTPSettings)]
		public string SMTPPasswordSalt { get { return ReadString("SMTPPasswordSalt"); } set { Store("SMTPPasswordSalt", value); } }

		/// <summary>
		/// Chooses the source from the EncryptSMTPPassword operation marker. Once that marker is
		/// present, the plaintext setting is no longer consulted, even if it still holds a value.
		/// </summary>
		public string GetDecryptedSMTPPassword() {
			if (HasDBService(DBService.SettingName("EncryptSMTPPassword"))) {
				return CipherUtility.DecryptSMTPPassword(SMTPPasswordEncrypted, SMTPPasswordSalt);
			} else {
				return SMTPPassword;
			}
		}

		/// <summary>
		/// Mirrors GetDecryptedSMTPPassword, so a password written here is read back from the same
		/// place that the getter will use.
		/// </summary>
		public void SetAndEncryptSMTPPassword(string password) {
			if (HasDBService(DBService.SettingName("EncryptSMTPPassword"))) {
				ForceSetEncryptedSMTPPassword(password);
			} else {
				SMTPPassword = password;
			}
		}

		/// <summary>
		/// Makes a fresh 32-character uppercase hex salt from a GUID with its dashes removed. The
		/// salt is stored before the ciphertext, and the plaintext is cleared last. These are three
		/// separate saves and three bus events.
		/// </summary>
		internal void ForceSetEncryptedSMTPPassword(string password) {
			var newSalt = Guid.NewGuid().ToString().Replace("-", "").ToUpper();
			SMTPPasswordSalt = newSalt;
			SMTPPasswordEncrypted = CipherUtility.EncryptSMTPPassword(password, newSalt);
			SMTPPassword = null;
		}

		[SettingProperty, ExportableSetting(SettingsGrouping.SMTPSettings)]
		public bool SMTPUseSSL { get { return ReadBool("SMTPUseSSL") ?? false; } set { Store("SMTPUseSSL", value); } }
		/// <summary>
		/// Stored as the enum's integer value. An unset value reads as 0, which is then cast to
		/// UseSSLMethod.
		/// </summary>
		[SettingProperty, ExportableSetting(SettingsGrouping.SMTPSettings)]
		public UseSSLMethod SMTPUseSSLMethod { get { return (UseSSLMethod)(ReadInt("SMTPUseSSLMethod") ?? 0); } set { Store("SMTPUseSSLMethod", (int)value); } }

		[SettingProperty, ExportableSetting(SettingsGrouping.SMTPSettings)]
		public string SMTPSenderAddress { get { return ReadString("SMTPSenderAddress"); } set { Store("SMTPSenderAddress", value); } }

		#endregion

		[SettingProperty, ExportableSetting(SettingsGrouping.BlockingProvider)]
		public string BlockingProvider { get { return ReadString("BlockingProvider"); } set { Store("BlockingProvider", value); } }

		/// <summary>
		/// Just testing.
		/// </summary>
		[SettingProperty]
		public string TestFieldX { get { return ReadString("TestFieldX"); } set { Store("TestFieldX", value); } }

		/// <summary>
		/// The currently active blocking provider, since BlockingProvider shouldn't be used directly.
		/// </summary>
		[SettingProperty]
		public string CurrentlyActiveBlockingProvider { get { return ReadString("CurrentlyActiveBlockingProvider"); } set { Store("CurrentlyActiveBlockingProvider", value); } }

		[SettingProperty, ExportableSetting(SettingsGrouping.DetectorSettings)]
		public string DetectorReportingToken { get { return ReadString("DetectorReportingToken"); } set { Store("DetectorReportingToken", value); } }

		[SettingProperty]
		public bool HasRegistered { get { return ReadBool("HasRegistered") ?? false; } set { Store("HasRegistered", value); } }

		[SettingProperty]
		public bool DiagnosticsTracingEnabled { get { return ReadBool("DiagnosticsTracingEnabled") ?? false; } set { Store("DiagnosticsTracingEnabled", value); } }

		[SettingProperty, ExportableSetting(SettingsGrouping.LogLevel)]
		public int LogLevel { get { return ReadInt("LogLevel") ?? 0; } set { Store("LogLevel", value); } }

		[SettingProperty, ExportableSetting(SettingsGrouping.ResetOnSuccess)]
		public bool ResetFailCountOnSuccessfulLogin { get { return ReadBool("ResetFailCountOnSuccessfulLogin") ?? false; } set { Store("ResetFailCountOnSuccessfulLogin", value); } }

		[SettingProperty, ExportableSetting(SettingsGrouping.CoalesceWinlogonNetworkSuccess)]
		public bool CoalesceWinlogonNetworkSuccess { get { return ReadBool("CoalesceWinlogonNetworkSuccess") ?? false; } set { Store("CoalesceWinlogonNetworkSuccess", value); } }

		#region Traffic Based RDP Detection

		[SettingProperty, ExportableSetting(SettingsGrouping.TrafficBasedRDPDetection)]
		public bool EnableTrafficBasedRDPDetection { get { return ReadBool("EnableTrafficBasedRDPDetection") ?? false; } set { Store("EnableTrafficBasedRDPDetection", value); } }

		[SettingProperty]
		[ExportableSetting(SettingsGrouping.TrafficBasedRDPDetection)]
		public bool TrafficBasedRDPDetectionDismissed { get { return ReadBool("TrafficBasedRDPDetectionDismissed") ?? false; } set { Store("TrafficBasedRDPDetectionDismissed", value); } }

		/// <summary>
		/// Both directions go through the clamp. For example, a stored 70000 or 0 reads as 3389.
		/// Setting the port to 0 stores 3389, because the ushort setter can only pass values from 0
		/// to 65535 and only 0 falls outside the range.
		/// </summary>
		[SettingProperty, ExportableSetting(SettingsGrouping.TrafficBasedRDPDetection)]
		public ushort RDPPort { get {
			var suggestedPort = ReadInt("RDPPort") ?? 3389;
			return (ushort) ClampToValidRDPPort(suggestedPort);
		} set { Store("RDPPort", ClampToValidRDPPort(value)); } }
		/// <summary>
		/// Accepts only 1 through 65535. Any other value, including negative values from a stored
		/// int, becomes 3389.
		/// </summary>
		private int ClampToValidRDPPort(int suggestedPort) {
			if (suggestedPort >= 1 && suggestedPort <= 65535) return suggestedPort;
			return 3389;
		}

		#endregion

		[SettingProperty, ExportableSetting(SettingsGrouping.GlobalBlacklist)]
		public int UseGlobalBlackListDays { get { return ReadInt("UseGlobalBlackListDays") ?? 0; } set { Store("UseGlobalBlackListDays", value); } }

		[SettingProperty, ExportableSetting(SettingsGrouping.Messages)]
		public string SendLicenseInfoTo { get { return ReadString("SendLicenseInfoTo"); } set { Store("SendLicenseInfoTo", value); } }

		[SettingProperty, ExportableSetting(SettingsGrouping.Messages)]
		public string SendDailyReportTo { get { return ReadString("SendDailyReportTo"); } set { Store("SendDailyReportTo", value); } }

		[SettingProperty, ExportableSetting(SettingsGrouping.Messages)]
		public string SendWeeklyReportTo { get { return ReadString("SendWeeklyReportTo"); } set { Store("SendWeeklyReportTo", value); } }

		/// <summary>
		/// Read back with whole-second precision after a reload, because Store writes the value
		/// without fractional seconds.
		/// </summary>
		[SettingProperty]
		public DateTime? SendDailyReportLast { get { return ReadDate("SendDailyReportLast"); } set { Store("SendDailyReportLast", value); } }

		[SettingProperty]
		public DateTime? SendWeeklyReportLast { get { return ReadDate("SendWeeklyReportLast"); } set { Store("SendWeeklyReportLast", value); } }

		[SettingProperty, ExportableSetting(SettingsGrouping.Messages)]
		public string SendAddRuleTo { get { return ReadString("SendAddRuleTo"); } set { Store("SendAddRuleTo", value); } }

		[SettingProperty, ExportableSetting(SettingsGrouping.Messages)]
		public string SendRemoveRuleTo { get { return ReadString("SendRemoveRuleTo"); } set { Store("SendRemoveRuleTo", value); } }

		[SettingProperty, ExportableSetting(SettingsGrouping.Messages)]
		public string SendStartStopTo { get { return ReadString("SendStartStopTo"); } set { Store("SendStartStopTo", value); } }

		/// <summary>
		/// Each read first checks whether the key was invalidated by a service event. That check
		/// may make a database round trip before the cache lookup.
		/// </summary>
		private int? ReadInt(string key) {
			RefreshIfInvalidated(key);
			int result;
			if (!_ints.TryGetValue(key, out result)) {
				return null;
			}
			return result;
		}

		/// <summary>
		/// Deletes the first row with this key and adds a new row with a new SettingID, rather than
		/// editing the row in place. A null value is still written as a row, with a null Value.
		/// </summary>
		private void Store(string key, int? i) {
			WithDB(db => {
				var item = db.Settings.FirstOrDefault(s => s.Key == key);
				if (item != null) {
					db.Settings.Remove(item);
				}
				db.Settings.Add(new Setting() {
					SettingID = Guid.NewGuid(),
					Key = key,
					Type = SettingsType.Int.ToString(),
					Value = i == null ? null : i.ToString()
				});
				// The cache is changed before SaveChanges. If the save throws, this instance keeps
				// the new value, and the bus is not told because the exception leaves before the
				// ChangedInt call.
				if (i == null) {
					_ints.Remove(key);
				} else {
					_ints[key] = i.Value;
				}
				db.SaveChanges();
			});
			// Runs after WithDB returns, so other instances and the service event see the change
			// only once the row has been saved.
			_changeBus.ChangedInt(key, i, _settingsInstanceID);
		}

		private string ReadString(string key) {
			RefreshIfInvalidated(key);
			string result;
			if (!_strings.TryGetValue(key, out result)) {
				return null;
			}
			return result;
		}

		/// <summary>
		/// Only the membership test is done under the lock; the database reload runs outside it, so
		/// a slow query does not block the event-loop thread from marking more keys.
		/// </summary>
		private void RefreshIfInvalidated(string key) {
			bool invalidated;
			lock (_invalidatedKeys) {
				invalidated = _invalidatedKeys.Contains(key);
			}
			if (invalidated) {
				RefreshSingleKey(key);
			}
		}

		/// <summary>
		/// Same row-replacement and cache-update order as the int overload. A null string removes
		/// the key from the cache but still writes a row.
		/// </summary>
		private void Store(string key, string str) {
			WithDB(db => {
				var item = db.Settings.FirstOrDefault(s => s.Key == key);
				if (item != null) {
					db.Settings.Remove(item);
				}
				db.Settings.Add(new Setting() {
					SettingID = Guid.NewGuid(),
					Key = key,
					Type = SettingsType.String.ToString(),
					Value = str
				});
				if (str == null) {
					_strings.Remove(key);
				} else {
					_strings[key] = str;
				}
				db.SaveChanges();
			});
			_changeBus.ChangedString(key, str, _settingsInstanceID);
		}

		private bool? ReadBool(string key) {
			RefreshIfInvalidated(key);
			bool result;
			if (!_bools.TryGetValue(key, out result)) {
				return null;
			}
			return result;
		}

		/// <summary>
		/// Writes the literal text "true" or "false", the only two values that UpdateSingleKey
		/// accepts back for a Bool row.
		/// </summary>
		private void Store(string key, bool? b) {
			WithDB(db => {
				var item = db.Settings.FirstOrDefault(s => s.Key == key);
				if (item != null) {
					db.Settings.Remove(item);
				}
				db.Settings.Add(new Setting() {
					SettingID = Guid.NewGuid(),
					Key = key,
					Type = SettingsType.Bool.ToString(),
					Value = b == null ? null : (b.Value ? "true" : "false")
				});
				if (b == null) {
					_bools.Remove(key);
				} else {
					_bools[key] = b.Value;
				}
				db.SaveChanges();
			});
			_changeBus.ChangedBool(key, b, _settingsInstanceID);
		}

		private DateTime? ReadDate(string key) {
			RefreshIfInvalidated(key);
			DateTime result;
			if (!_dates.TryGetValue(key, out result)) {
				return null;
			}
			return result;
		}

		/// <summary>
		/// The cache keeps the full DateTime, but the row holds only whole seconds in invariant
		/// format. For example, a value with 500 ms still has them here and loses them after the
		/// next reload.
		/// </summary>
		private void Store(string key, DateTime? dt) {
			WithDB(db => {
				var item = db.Settings.FirstOrDefault(s => s.Key == key);
				if (item != null) {
					db.Settings.Remove(item);
				}
				db.Settings.Add(new Setting() {
					SettingID = Guid.NewGuid(),
					Key = key,
					Type = SettingsType.DateTime.ToString(),
					Value = dt == null ? null : dt.Value.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture)
				});
				if (dt == null) {
					_dates.Remove(key);
				} else {
					_dates[key] = dt.Value;
				}
				db.SaveChanges();
			});
			_changeBus.ChangedDateTime(key, dt, _settingsInstanceID);
		}

		/// <summary>
		/// Loads every row without change tracking and applies each one through UpdateSingleKey.
		/// Keys already in the caches but missing from the database are left as they are.
		/// </summary>
		private void Refresh() {
			WithDB(db => {
				int totalSettingsLoads = Interlocked.Increment(ref _totalSettingsLoads);
				var sw = Stopwatch.StartNew();
				// Rows are applied in the order the query returns them, so if two rows share a
				// key, the last one wins.
				var settings = db.Settings.AsNoTracking().ToArray();
				foreach (var setting in settings) {
					UpdateSingleKey(setting);
				}
				sw.Stop();
				var elapsedTicks = sw.ElapsedTicks;
				var newTotalSettingsLoadingTicks = Interlocked.Add(ref _totalSettingsLoadingTicks, elapsedTicks);
				var totalSettingsLoadTimeSpan = TimeSpan.FromTicks(newTotalSettingsLoadingTicks);

				// The stack trace is included so that the log shows which caller caused the full
				// load.
				wLog2.Log(string.Format("#SETTINGS# Loaded all settings in {0} (total: {1}; load #{2}); where? {3}",
					sw.Elapsed, totalSettingsLoadTimeSpan, totalSettingsLoads, new StackTrace()),
					0);
			});
		}

		/// <summary>
		/// Rows whose Type does not parse are skipped. For Int, Bool and DateTime, a Value that
		/// does not parse removes the key, so a stored null or bad value reads back as the
		/// property's default.
		/// </summary>
		private void UpdateSingleKey(Setting setting) {
			SettingsType type;
			if (!Enum.TryParse(setting.Type, out type)) return;
			var key = setting.Key;
			var value = setting.Value;
			switch (type) {
				case SettingsType.Int:
					int i;
					if (int.TryParse(value, out i)) {
						_ints[key] = i;
					} else {
						_ints.Remove(key);
					}
					break;
				// Matching is exact and case-sensitive: "True" or "1" is not recognised, and such
				// a value removes the key.
				case SettingsType.Bool:
					bool? b = null;
					if (value == "true") {
						b = true;
					} else if (value == "false") {
						b = false;
					}
					if (b != null) {
						_bools[key] = b.Value;
					} else {
						_bools.Remove(key);
					}
					break;
				// Strings are taken as stored, including null, which leaves the key in the cache
				// with a null value.
				case SettingsType.String:
					_strings[key] = value;
					break;
				case SettingsType.DateTime:
					DateTime date;
					// The format must match the one Store writes. Values are read back as the
					// same clock time Store wrote, with no zone conversion.
					if (DateTime.TryParseExact(value, "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out date)) {
						_dates[key] = date;
					} else {
						_dates.Remove(key);
					}
					break;
				// The value, which is a time stamp, is ignored. Only the key's presence marks the
				// operation as done.
				case SettingsType.DBServiceOperation:
					_dbOps.Add(key);
					break;
			}
		}
		
		/// <summary>
		/// Answers from the cache only, so a marker written by another process is not seen until
		/// this instance reloads its settings.
		/// </summary>
		internal bool HasDBService(string key)
		{
			return _dbOps.Contains(key);
		}
		/// <summary>
		/// Adds a new row on every call without removing older rows. Repeated calls leave several
		/// rows for the same key, which is harmless because only presence matters.
		/// </summary>
		internal void SetDBServiceDone(string key)
		{
			_dbOps.Add(key);
			WithDB(db => {
				db.Settings.Add(new Setting() {
					SettingID = Guid.NewGuid(),
					Key = key,
					Type = SettingsType.DBServiceOperation.ToString(),
					Value = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss")
				});
				db.SaveChanges();
			});
		}

		/// <summary>
		/// With the factory constructor, each call gets a new context that is disposed afterwards.
		/// With the context constructor, every call uses the one supplied context, and this class
		/// never disposes it.
		/// </summary>
		private void WithDB(Action<ObvilinLocalDBContext> act) {
			if (_avoidDispose) {
				act(_repositoryFactory());
			} else {
				using (var db = _repositoryFactory()) {
					act(db);
				}
			}
		}

		/// <summary>
		/// Checks only the four value caches, not the DB-operation markers, and does not refresh
		/// invalidated keys first.
		/// </summary>
		public bool HasSetting(string key) {
			if (_dates.ContainsKey(key)) return true;
			if (_ints.ContainsKey(key)) return true;
			if (_bools.ContainsKey(key)) return true;
			if (_strings.ContainsKey(key)) return true;
			return false;
		}

		/// <summary>
		/// The order matters: Refresh fills the caches before PatchUp reads the SMTP settings, and
		/// PatchUp may call Store, which already needs the static bus.
		/// </summary>
		public SettingsLive(RepositoryFactory repositoryFactory) {
			if (repositoryFactory == null) throw new ArgumentNullException("repositoryFactory");
			_repositoryFactory = repositoryFactory;
			_avoidDispose = false;
			Refresh();
			PatchUpSMTPSettingsIfNotDoneAlready();
			HookChangeBus();
		}

		/// <summary>
		/// The given context is wrapped in a factory that always returns it, so every database call
		/// of this instance shares that context.
		/// </summary>
		public SettingsLive(ObvilinLocalDBContext ctx) {
			_repositoryFactory = new RepositoryFactory(() => ctx);
			_avoidDispose = true;
			Refresh();
			PatchUpSMTPSettingsIfNotDoneAlready();
			HookChangeBus();
		}

		/// <summary>
		/// Runs only when SSL is on and the port is nonzero. An unset port reads as 25, so it
		/// passes this check. If converting the method for that port changes it, the new method is
		/// stored and all settings are loaded again.
		/// </summary>
		private void PatchUpSMTPSettingsIfNotDoneAlready() {
			if (SMTPUseSSL && SMTPPort != 0) {
				var oldUseSSLMethod = SMTPUseSSLMethod;
				var newUseSSLMethod = oldUseSSLMethod.ToExplicitSSLMethod(SMTPPort);
				if (newUseSSLMethod != oldUseSSLMethod) {
					SMTPUseSSLMethod = newUseSSLMethod;
					Refresh();
				}
			}
		}

		/// <summary>
		/// Subscribes this instance to the static bus for the life of the process; the
		/// subscriptions are kept in no field.
		/// </summary>
		private void HookChangeBus() {
			_changeBus.BoolChanges.Subscribe(newValue => {
				// Skips the instance's own writes, because Store already updated this cache. A
				// change from another instance replaces the cached value, or removes it when the
				// value is null.
				if (newValue.SettingsSource == _settingsInstanceID) return;
				string key = newValue.Key;
				if (newValue.Value == null) {
					_bools.Remove(key);
				} else {
					_bools[key] = newValue.Value.Value;
				}
			});
			_changeBus.IntChanges.Subscribe(newValue => {
				if (newValue.SettingsSource == _settingsInstanceID) return;
				string key = newValue.Key;
				if (newValue.Value == null) {
					_ints.Remove(key);
				} else {
					_ints[key] = newValue.Value.Value;
				}
			});
			_changeBus.DateTimeChanges.Subscribe(newValue => {
				if (newValue.SettingsSource == _settingsInstanceID) return;
				string key = newValue.Key;
				if (newValue.Value == null) {
					_dates.Remove(key);
				} else {
					_dates[key] = newValue.Value.Value;
				}
			});
			_changeBus.StringChanges.Subscribe(newValue => {
				if (newValue.SettingsSource == _settingsInstanceID) return;
				string key = newValue.Key;
				if (newValue.Value == null) {
					_strings.Remove(key);
				} else {
					_strings[key] = newValue.Value;
				}
			});

			// Marks the key without reloading it. The reload is deferred to the next Read call for
			// that key, which happens on the reader's thread.
			_changeBus.Invalidations.ObserveOn(_eventLoopScheduler).Subscribe(key => {
				lock (_invalidatedKeys) {
					_invalidatedKeys.Add(key);
				}
			});
		}

		/// <summary>
		/// Reloads one row and applies it with UpdateSingleKey. It adds to the same shared counters
		/// and timing totals as Refresh.
		/// </summary>
		private void RefreshSingleKey(string key) {
			WithDB(db => {
				int totalSettingsLoads = Interlocked.Increment(ref _totalSettingsLoads);
				var sw = Stopwatch.StartNew();
				// If no row exists for the key, the cached value is left unchanged rather than
				// cleared.
				var setting = db.Settings.AsNoTracking().FirstOrDefault(s => s.Key == key);
				if (setting != null) {
					UpdateSingleKey(setting);
				}
				sw.Stop();
				var elapsedTicks = sw.ElapsedTicks;
				var newTotalSettingsLoadingTicks = Interlocked.Add(ref _totalSettingsLoadingTicks, elapsedTicks);
				var totalSettingsLoadTimeSpan = TimeSpan.FromTicks(newTotalSettingsLoadingTicks);
				wLog2.Log(string.Format("#SETTINGSLIVE# Refreshed single key {0} in settings: {1} (total: {2}; load #{3})",
					key, sw.Elapsed, totalSettingsLoadTimeSpan, totalSettingsLoads),
					0);
			});
		}
	}
}
