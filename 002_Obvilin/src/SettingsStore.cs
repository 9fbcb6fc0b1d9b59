/*
 * Keeps typed application settings in memory, backed by a Settings table reached through an Entity
 * Framework context, and passes writes on to other instances. Each constructor loads every stored
 * row into four per-type dictionaries (int, bool, string, DateTime), then normalizes the SMTP SSL
 * method and subscribes to the static change hub, so Connect must have created that hub before any
 * instance is built. Property getters read the dictionaries, first re-querying a key from the
 * database if a service event has invalidated it. Setters replace the row, update memory, save,
 * then publish the change both in-process and as a service event. Other instances apply in-process
 * changes whose source id differs from their own.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Globalization;
using System.Diagnostics;
using System.Threading;
using System.Data.Entity;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Obvilin.Client;
using Obvilin.Client.Core;
using Obvilin.Client.LocalDatabase;
using Obvilin.Client.Repository;
using Obvilin.ClientCommon;
using Obvilin.ClientCommon.Core;


public sealed class SettingsStore
{
    /// <summary>
    /// Shared by every instance and assigned only by Connect; each constructor subscribes to it and
    /// every setter publishes through it, so both throw NullReferenceException until Connect has
    /// run.
    /// </summary>
    private static SettingChangeHub changeHub;

    private readonly RepositoryFactory repositoryFactory;
    /// <summary>
    /// True when the factory wraps a caller-supplied context; WithContext then never disposes that
    /// context, because the caller owns it.
    /// </summary>
    private readonly bool repositoryFactoryIsBorrowed;

    /// <summary>
    /// Identifies this instance as the source of the changes it publishes, so its own subscriptions
    /// can skip the echo of a write the setter already applied to memory.
    /// </summary>
    private readonly Guid guid = Guid.NewGuid();
    /// <summary>
    /// A missing key means no stored row or an unparseable value; getters turn that into null and
    /// properties turn it into their defaults.
    /// </summary>
    private readonly Dictionary<string, int> intSettings = new Dictionary<string, int>();
    private readonly Dictionary<string, bool> boolSettings = new Dictionary<string, bool>();
    private readonly Dictionary<string, string> stringSettings = new Dictionary<string, string>();
    private readonly Dictionary<string, DateTime> dateTimeSettings = new Dictionary<string, DateTime>();
    /// <summary>
    /// Keys loaded from DBServiceOperation rows or added by MarkDbServiceOperation; membership
    /// decides, for example, whether the SMTP password is stored encrypted or plain.
    /// </summary>
    private readonly HashSet<String> dbRepositoryOperationKeys = new HashSet<String>();
    /// <summary>
    /// Keys named by incoming invalidation events. The set is locked because entries are added on
    /// the scheduler thread while getters read it on the caller's thread. Entries are never
    /// removed.
    /// </summary>
    private readonly HashSet<String> subscribedKeys = new HashSet<String>();

    /// <summary>
    /// Owns the factory, so each database access creates a context and disposes it. Loading must
    /// come before SSL normalization, because the normalization reads properties that are served
    /// from the dictionaries.
    /// </summary>
    public SettingsStore(RepositoryFactory dbf)
    {

        // accept argument
        if (dbf == null) throw new ArgumentNullException("dbf");
        this.repositoryFactory = dbf;
        this.repositoryFactoryIsBorrowed = false;


        // setup in-memory settings loading
        ReloadAll();
        EnableChangeNotifications();
        EnableChangeSubscriptions();
    }
    /// <summary>
    /// Borrows the given context: every database access reuses it and nothing here disposes it, so
    /// the caller must keep it alive as long as this instance is used. The fields are
    /// re-initialized here with the same values as their initializers.
    /// </summary>
    public SettingsStore(ObvilinLocalDBContext context)
    {

        // setup repository factory
        this.guid = Guid.NewGuid();
        this.intSettings = new Dictionary<string, int>();
        this.boolSettings = new Dictionary<string, bool>();
        this.stringSettings = new Dictionary<string, string>();
        this.dateTimeSettings = new Dictionary<string, DateTime>();
        this.dbRepositoryOperationKeys = new HashSet<String>();
        this.subscribedKeys = new HashSet<String>();
        RepositoryFactory f = null;
        if (f == null) f = new RepositoryFactory(() => context);
        repositoryFactory = f;

        repositoryFactoryIsBorrowed = true;
        // setup in-memory settings loading
        ReloadAll();
        EnableChangeNotifications();
        EnableChangeSubscriptions();


    }

    /// <summary>
    /// Running totals across all instances, updated with Interlocked; full reloads and single-key
    /// reloads both add to the same counters.
    /// </summary>
    static long reloadAllTime = 0;
    static int reloadAllCount = 0;
    /// <summary>
    /// One dedicated thread shared by all instances; recording of invalidated keys is moved onto
    /// it, so keys are recorded one at a time in arrival order.
    /// </summary>
    private static readonly EventLoopScheduler scheduler = new EventLoopScheduler();

    /// <summary>
    /// Must run before the first instance is constructed. A second call replaces the hub, but
    /// instances already built stay subscribed to the old one.
    /// </summary>
    public static void Connect(ClientServiceHost host)
    {
        changeHub = new SettingChangeHub(host);
    }

    [Persisted]
    public bool IsWatchingEnabled
    {
        // A missing or unparseable value reads as false.
        get { return GetBoolValue(StringResolver.GetString(2036244875)) ?? false; }
        set { SetBoolValue(StringResolver.GetString(2036244875), value); }
    }

    [Persisted]
    public string ContactEmail
    {
        get { return GetStringValue(StringResolver.GetString(2036244909)); }
        set { SetStringValue(StringResolver.GetString(2036244909), value); }
    }

    [Persisted]
    public string ContactPhone
    {
        get { return GetStringValue(StringResolver.GetString(2036244958)); }
        set { SetStringValue(StringResolver.GetString(2036244958), value); }
    }

    [Persisted]
    public string ContactName
    {
        get { return GetStringValue(StringResolver.GetString(2036244997)); }
        set { SetStringValue(StringResolver.GetString(2036244997), value); }
    }

    [Persisted]
    public string ContactCompany
    {
        get { return GetStringValue(StringResolver.GetString(2036245018)); }
        set { SetStringValue(StringResolver.GetString(2036245018), value); }
    }

    [Persisted]
    public bool IsAlertingEnabled
    {
        // Unlike the other boolean flags here, a missing value reads as true.
        get { return GetBoolValue(StringResolver.GetString(2036245057)) ?? true; }
        set { SetBoolValue(StringResolver.GetString(2036245057), value); }
    }

    [Persisted]
    public bool IsLoggingEnabled
    {
        get { return GetBoolValue(StringResolver.GetString(2036245089)) ?? false; }
        set { SetBoolValue(StringResolver.GetString(2036245089), value); }
    }

    [Persisted]
    public bool IsNotificationsEnabled
    {
        get { return GetBoolValue(StringResolver.GetString(2036245141)) ?? false; }
        set { SetBoolValue(StringResolver.GetString(2036245141), value); }
    }

    [Persisted]
    public bool IsAutoUpdateEnabled
    {
        get { return GetBoolValue(StringResolver.GetString(2036245182)) ?? false; }
        set { SetBoolValue(StringResolver.GetString(2036245182), value); }
    }

    [Persisted]
    [SettingsGroup(SettingsGrouping.SMTPSettings)]
    public int SmtpPort
    {
        // Falls back to 25 when no int is stored or the stored text failed to parse.
        get { return GetIntValue(StringResolver.GetString(2036245229)) ?? 25; }
        set { SetIntValue(StringResolver.GetString(2036245229), value); }
    }

    [SettingsGroup(SettingsGrouping.SMTPSettings)]
    [Persisted]
    public string SmtpHost
    {
        get { return GetStringValue(StringResolver.GetString(2036245234)); }
        set { SetStringValue(StringResolver.GetString(2036245234), value); }
    }

    [Persisted]
    [SettingsGroup(SettingsGrouping.SMTPSettings)]
    public string SmtpUserName
    {
        get { return GetStringValue(StringResolver.GetString(2036245251)); }
        set { SetStringValue(StringResolver.GetString(2036245251), value); }
    }

    /// <summary>
    /// Used only when the operation key is not marked as a DBServiceOperation; EncryptSmtpPassword
    /// sets it to null.
    /// </summary>
    [Persisted]
    public string SmtpPasswordPlain
    {
        get { return GetStringValue(StringResolver.GetString(2036245276)); }
        set { SetStringValue(StringResolver.GetString(2036245276), value); }
    }

    [SettingsGroup(SettingsGrouping.SMTPSettings)]
    [Persisted]
    public string SmtpPasswordEncrypted
    {
        get { return GetStringValue(StringResolver.GetString(2036245289)); }
        set { SetStringValue(StringResolver.GetString(2036245289), value); }
    }

    [Persisted]
    [SettingsGroup(SettingsGrouping.SMTPSettings)]
    public string SmtpPasswordKey
    {
        get { return GetStringValue(StringResolver.GetString(2036245325)); }
        set { SetStringValue(StringResolver.GetString(2036245325), value); }
    }

    /// <summary>
    /// Chooses the storage by whether the operation key is recorded as a DBServiceOperation. If it
    /// is, the encrypted value is decrypted with the stored key; otherwise the plain value is
    /// returned. SetSmtpPassword makes the same check, so reads and writes use the same storage.
    /// </summary>
    public string GetSmtpPassword()
    {
        if (IsDbServiceOperation(ServiceKeys.WithSettingPrefix(StringResolver.GetString(2036245338))))
        {
            return CipherUtility.DecryptSMTPPassword(SmtpPasswordEncrypted, SmtpPasswordKey);
        }
        else
        {
            return SmtpPasswordPlain;
        }
    }

    /// <summary>
    /// Writes to whichever storage GetSmtpPassword currently reads from, using the same membership
    /// check.
    /// </summary>
    public void SetSmtpPassword(string password)
    {
        if (IsDbServiceOperation(ServiceKeys.WithSettingPrefix(StringResolver.GetString(2036245338))))
        {
            EncryptSmtpPassword(password);
        }
        else
        {
            SmtpPasswordPlain = password;
        }
    }

    /// <summary>
    /// Each call makes a new key from a fresh GUID, so a stored password is never re-encrypted with
    /// an old key. Key, ciphertext and the cleared plain value are three separate writes, each
    /// saved and published on its own, with the key written first.
    /// </summary>
    internal void EncryptSmtpPassword(string password)
    {
        string key = Guid.NewGuid().ToString().Replace(StringResolver.GetString(2036255052), string.Empty).ToUpper();
        SmtpPasswordKey = key;
        SmtpPasswordEncrypted = CipherUtility.EncryptSMTPPassword(password, key);
        SmtpPasswordPlain = null;
    }

    [SettingsGroup(SettingsGrouping.SMTPSettings)]
    [Persisted]
    public bool SmtpUseSsl
    {
        get { return GetBoolValue(StringResolver.GetString(2036245372)) ?? false; }
        set { SetBoolValue(StringResolver.GetString(2036245372), value); }
    }

    [SettingsGroup(SettingsGrouping.SMTPSettings)]
    [Persisted]
    public UseSSLMethod SmtpSslMethod
    {
        // Stored as the enum's int value; when nothing is stored, 0 is cast to UseSSLMethod.
        get { return (UseSSLMethod)(GetIntValue(StringResolver.GetString(2036245391)) ?? 0); }
        set { SetIntValue(StringResolver.GetString(2036245391), (int)value); }
    }

    [Persisted]
    [SettingsGroup(SettingsGrouping.SMTPSettings)]
    public string SmtpSenderAddress
    {
        get { return GetStringValue(StringResolver.GetString(2036245412)); }
        set { SetStringValue(StringResolver.GetString(2036245412), value); }
    }

    [SettingsGroup(SettingsGrouping.BlockingProvider)]
    [Persisted]
    public string BlockingProviderName
    {
        get { return GetStringValue(StringResolver.GetString(2036245436)); }
        set { SetStringValue(StringResolver.GetString(2036245436), value); }
    }

    [Persisted]
    public string DetectorEndpoint
    {
        get { return GetStringValue(StringResolver.GetString(2036246731)); }
        set { SetStringValue(StringResolver.GetString(2036246731), value); }
    }

    [Persisted]
    public string ActivationKey
    {
        get { return GetStringValue(StringResolver.GetString(2036245461)); }
        set { SetStringValue(StringResolver.GetString(2036245461), value); }
    }

    [SettingsGroup(SettingsGrouping.DetectorSettings)]
    [Persisted]
    public string DetectorName
    {
        get { return GetStringValue(StringResolver.GetString(2036245491)); }
        set { SetStringValue(StringResolver.GetString(2036245491), value); }
    }

    [Persisted]
    public bool IsDetectionActive
    {
        get { return GetBoolValue(StringResolver.GetString(2036247574)) ?? false; }
        set { SetBoolValue(StringResolver.GetString(2036247574), value); }
    }

    [Persisted]
    public bool IsDetectionPaused
    {
        get { return GetBoolValue(StringResolver.GetString(2036247586)) ?? false; }
        set { SetBoolValue(StringResolver.GetString(2036247586), value); }
    }

    [Persisted]
    [SettingsGroup(SettingsGrouping.LogLevel)]
    public int LogLevelValue
    {
        get { return GetIntValue(StringResolver.GetString(2036247618)) ?? 0; }
        set { SetIntValue(StringResolver.GetString(2036247618), value); }
    }

    [Persisted]
    [SettingsGroup(SettingsGrouping.ResetOnSuccess)]
    public bool ResetOnSuccessEnabled
    {
        // GetValueOrDefault yields false when nothing is stored.
        get { return GetBoolValue(StringResolver.GetString(2036247635)).GetValueOrDefault(); }
        set { SetBoolValue(StringResolver.GetString(2036247635), value); }
    }

    [Persisted]
    [SettingsGroup(SettingsGrouping.CoalesceWinlogonNetworkSuccess)]
    public bool CoalesceWinlogonSuccess
    {
        get { return GetBoolValue(StringResolver.GetString(2036247673)).GetValueOrDefault(); }
        set { SetBoolValue(StringResolver.GetString(2036247673), value); }
    }

    [Persisted]
    [SettingsGroup(SettingsGrouping.TrafficBasedRDPDetection)]
    public bool IsTrafficRdpDetectionEnabled
    {
        get { return GetBoolValue(StringResolver.GetString(2036247716)).GetValueOrDefault(); }
        set { SetBoolValue(StringResolver.GetString(2036247716), value); }
    }

    [Persisted]
    [SettingsGroup(SettingsGrouping.TrafficBasedRDPDetection)]
    public bool IsTrafficRdpBlockingEnabled
    {
        get { return GetBoolValue(StringResolver.GetString(2036247747)).GetValueOrDefault(); }
        set { SetBoolValue(StringResolver.GetString(2036247747), value); }
    }

    [SettingsGroup(SettingsGrouping.TrafficBasedRDPDetection)]
    [Persisted]
    public ushort RdpPort
    {
        // Out-of-range values are replaced on read as well as on write, so a stored 0 or 70000
        // that came from another path still reads as 3389. On write a ushort can only fall outside
        // the range as 0, which is stored as 3389.
        get { return (ushort)ValidatePort(GetIntValue(StringResolver.GetString(2036247787)) ?? 3389); }
        set { SetIntValue(StringResolver.GetString(2036247787), ValidatePort(value)); }
    }

    /// <summary>
    /// Accepts 1 through 65535 and maps anything else to 3389; for example 443 stays 443, while 0
    /// or -5 becomes 3389.
    /// </summary>
    private int ValidatePort(int port)
    {
        if (port >= 1 && port <= 65535) return port;
        return 3389;
    }

    [SettingsGroup(SettingsGrouping.GlobalBlacklist)]
    [Persisted]
    public int GlobalBlacklistLimit
    {
        // Reads 0 when nothing is stored.
        get { return GetIntValue(StringResolver.GetString(2036247801)).GetValueOrDefault(); }
        set { SetIntValue(StringResolver.GetString(2036247801), value); }
    }

    [Persisted]
    [SettingsGroup(SettingsGrouping.Messages)]
    public string MessageHeader
    {
        get { return GetStringValue(StringResolver.GetString(2036247836)); }
        set { SetStringValue(StringResolver.GetString(2036247836), value); }
    }

    [Persisted]
    [SettingsGroup(SettingsGrouping.Messages)]
    public string MessageBody
    {
        get { return GetStringValue(StringResolver.GetString(2036247860)); }
        set { SetStringValue(StringResolver.GetString(2036247860), value); }
    }

    [Persisted]
    [SettingsGroup(SettingsGrouping.Messages)]
    public string MessageFooter
    {
        get { return GetStringValue(StringResolver.GetString(2036247884)); }
        set { SetStringValue(StringResolver.GetString(2036247884), value); }
    }

    [Persisted]
    public DateTime? LastBlockTime
    {
        // Null when the key is absent or its stored text did not match the exact pattern that
        // LoadSingleSetting parses.
        get { return GetDateTimeValue(StringResolver.GetString(2036247911)); }
        set { SetDateTimeValue(StringResolver.GetString(2036247911), value); }
    }

    [Persisted]
    public DateTime? LastReportTime
    {
        get { return GetDateTimeValue(StringResolver.GetString(2036247929)); }
        set { SetDateTimeValue(StringResolver.GetString(2036247929), value); }
    }

    [Persisted]
    [SettingsGroup(SettingsGrouping.Messages)]
    public string MessageSubject
    {
        get { return GetStringValue(StringResolver.GetString(2036247954)); }
        set { SetStringValue(StringResolver.GetString(2036247954), value); }
    }

    [Persisted]
    [SettingsGroup(SettingsGrouping.Messages)]
    public string MessageRecipients
    {
        get { return GetStringValue(StringResolver.GetString(2036247982)); }
        set { SetStringValue(StringResolver.GetString(2036247982), value); }
    }

    [SettingsGroup(SettingsGrouping.Messages)]
    [Persisted]
    public string MessageSender
    {
        get { return GetStringValue(StringResolver.GetString(2036248007)); }
        set { SetStringValue(StringResolver.GetString(2036248007), value); }
    }

    /// <summary>
    /// All four getters work the same way: re-query the key if it was invalidated, then look it up
    /// only in the dictionary for its own type. A key stored under another type is therefore
    /// reported as missing.
    /// </summary>
    private int? GetIntValue(string key)
    {
        VerifySubscription(key);
        int value;
        if (!this.intSettings.TryGetValue(key, out value))
        {
            return null;
        }
        return value;
    }

    private string GetStringValue(string key)
    {
        VerifySubscription(key);
        string value;
        if (!this.stringSettings.TryGetValue(key, out value))
        {
            return null;
        }
        return value;
    }

    private bool? GetBoolValue(string key)
    {
        VerifySubscription(key);
        bool value;
        if (!this.boolSettings.TryGetValue(key, out value))
        {
            return null;
        }
        return value;
    }

    private DateTime? GetDateTimeValue(string key)
    {
        VerifySubscription(key);
        DateTime value;
        if (!this.dateTimeSettings.TryGetValue(key, out value))
        {
            return null;
        }
        return value;
    }

    /// <summary>
    /// Reads every row without change tracking and merges each one into memory. Keys whose rows no
    /// longer exist are not cleared, because only the rows present are visited.
    /// </summary>
    private void ReloadAll()
    {
        WithContext(context =>
        {
            // Shares the call counter and time total with ReloadSingleSetting, so the logged
            // number counts both kinds of reload.
            int count = Interlocked.Increment(ref reloadAllCount);
            var sw = Stopwatch.StartNew();


            var settings = context.Settings.AsNoTracking().ToArray();

            foreach (var setting in settings)
            {
                LoadSingleSetting(setting);
            }




            sw.Stop();
            var ticks = sw.ElapsedTicks;
            var total = Interlocked.Add(ref reloadAllTime, ticks);
            var totalsw = TimeSpan.FromTicks(total);

            // A full stack trace is captured on every reload so the log line shows the caller.
            var st = new StackTrace();
            wLog2.Log(string.Format("ReloadAll({0} total s. this s. #{2} caller = {3})", sw.Elapsed, totalsw, count, st), 0);
        });
    }

    /// <summary>
    /// Re-reads one row by key and merges it; when no row exists, the in-memory value is left as it
    /// was.
    /// </summary>
    private void ReloadSingleSetting(string key)
    {
        WithContext(context =>
        {
            int count = Interlocked.Increment(ref reloadAllCount);
            var sw = Stopwatch.StartNew();

            var setting = (from s in context.Settings.AsNoTracking() where s.Key == key select s).FirstOrDefault();

            if (setting != null)
            {
                LoadSingleSetting(setting);
            }

            sw.Stop();
            var ticks = sw.ElapsedTicks;
            var total = Interlocked.Add(ref reloadAllTime, ticks);
            var totalsw = TimeSpan.FromTicks(total);

            wLog2.Log(string.Format(StringResolver.GetString(2036246614), key, sw.Elapsed, totalsw, count), 0);
        });
    }

    /// <summary>
    /// Dispatches on the row's Type text. A name that does not parse as SettingType leaves memory
    /// untouched, and StringSet rows parse but match no case, so they are ignored too.
    /// </summary>
    private void LoadSingleSetting(Setting setting)
    {
        SettingType type;
        // Enum.TryParse also accepts numeric text, so a Type of "1" parses as Bool.
        if (!Enum.TryParse(setting.Type, out type)) return;


        // Take a snapshot of value
        var key = setting.Key;
        var value = setting.Value;

        switch (type)
        {
            case SettingType.Int:
                {
                    int parsedValue;
                    // Text that does not parse, including a null written by a setter, removes the
                    // key so the property falls back to its default.
                    if (int.TryParse(value, out parsedValue))
                    {
                        this.intSettings[key] = parsedValue;
                    }
                    else
                    {
                        this.intSettings.Remove(key);
                    }
                    break;
                }
            case SettingType.Bool:
                {
                    bool? parsedValue = null;
                    // Only the exact texts "1" and "0" are accepted, which is what SetBoolValue
                    // writes; "true", "" or null removes the key.
                    if (value == "1")
                    {
                        parsedValue = true;
                    }
                    else if (value == "0")
                    {
                        parsedValue = false;
                    }

                    if (parsedValue != null)
                    {
                        this.boolSettings[key] = parsedValue.Value;
                    }
                    else
                    {
                        this.boolSettings.Remove(key);
                    }
                    break;
                }
            case SettingType.String:
                {
                    // A null value is kept here as an entry holding null, while SetStringValue
                    // removes the key for null. GetStringValue returns null in both cases, but
                    // HasSetting answers true after a reload and false after a set.
                    this.stringSettings[key] = value;
                    break;
                }
            case SettingType.DateTime:
                {
                    DateTime parsedValue;
                    // This must match the format the setters write. The text is read back as the
                    // same clock time the setter wrote, with no zone conversion.
                    const string DateTimeFormat = @"yyyy-MM-dd HH:mm:ss.fffffff";
                    const DateTimeStyles DateTimeStyle = DateTimeStyles.None;
                    if (DateTime.TryParseExact(value, DateTimeFormat, CultureInfo.InvariantCulture, DateTimeStyle, out parsedValue))
                    {
                        this.dateTimeSettings[key] = parsedValue;
                    }
                    else
                    {
                        this.dateTimeSettings.Remove(key);
                    }
                    break;
                }
            case SettingType.DBServiceOperation:
                {
                    // Only ever adds, so a reload never clears a marker; the row's Value is not
                    // read.
                    this.dbRepositoryOperationKeys.Add(key);
                    break;
                }
        }

    }
    /// <summary>
    /// True once the key has been loaded from a DBServiceOperation row or marked in this instance.
    /// </summary>
    internal bool IsDbServiceOperation(string s)
    {
        return this.dbRepositoryOperationKeys.Contains(s);
    }
    /// <summary>
    /// Updates memory first and then inserts a row stamped with the current UTC time. It publishes
    /// nothing, so other instances see the mark only after they reload. Each call adds another row
    /// for the key.
    /// </summary>
    internal void MarkDbServiceOperation(string s)
    {
        this.dbRepositoryOperationKeys.Add(s);
        WithContext(context =>
            {
                context.Settings.Add(new Setting() { SettingID = Guid.NewGuid(), Key = s, Type = SettingType.DBServiceOperation.ToString(), Value = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss.fffffff") });
                context.SaveChanges();

            });
    }
    /// <summary>
    /// With a borrowed factory, every call gets the same context, so entities it tracks carry over
    /// from one call to the next. An owned factory gives a fresh context per call, disposed even if
    /// the action throws.
    /// </summary>
    private void WithContext(Action<ObvilinLocalDBContext> action)
    {
        if (repositoryFactoryIsBorrowed)
        {
            action(repositoryFactory());
        }
        else
        {
            using (var context = repositoryFactory())
            {
                action(context);
            }
        }
    }

    /// <summary>
    /// Checks only the four typed dictionaries, so a key held only as a DBServiceOperation marker
    /// returns false.
    /// </summary>
    public bool HasSetting(string key)
    {
        if (this.dateTimeSettings.ContainsKey(key)) return true;
        if (this.intSettings.ContainsKey(key)) return true;
        if (this.boolSettings.ContainsKey(key)) return true;
        if (this.stringSettings.ContainsKey(key)) return true;

        return false;

    }
    /// <summary>
    /// if sslMode is concrete, and a different methon is configured, the configuration is adjusted.
    /// </summary>
    private void EnableChangeNotifications()
    {
        // Runs only when SSL is on and the port is non-zero. If the resolver returns a different
        // method for the stored method and port, the new method is written back (saved and
        // published) and everything is reloaded. It runs before EnableChangeSubscriptions, so this
        // instance is not yet listening to its own publish.
        if (this.SmtpUseSsl && this.SmtpPort != 0)
        {
            var method = this.SmtpSslMethod;

            var r = SslMethodResolver.GetNormalizedSSLMethod(method, this.SmtpPort);
            if (method != r)
            {
                this.SmtpSslMethod = r;
                ReloadAll();
            }
        }

    }
    private void EnableChangeSubscriptions()
    {
        // Only records the key; the actual re-query happens lazily, in the next getter call for
        // that key, through VerifySubscription.
        changeHub.ObserveInvalidatedKeys().ObserveOn(scheduler).Subscribe(key => { lock (subscribedKeys) { subscribedKeys.Add(key); } });

        // Subject.OnNext calls this on the publisher's thread; changes that carry this instance's
        // guid are skipped because its setter has already updated memory. A null value removes the
        // key.
        changeHub.ObserveDateChanges().Subscribe(change =>
            {
                if (change.GetSourceId() != guid)
                {
                    var key = change.GetKey();
                    var value = change.GetValue();
                    if (value == null)
                    {
                        this.dateTimeSettings.Remove(key);
                    }
                    else
                    {
                        this.dateTimeSettings[key] = value.Value;
                    }
                }

            });

        // Same handling as the date changes, applied to the int dictionary.
        changeHub.ObserveIntChanges().Subscribe(change =>
            {
                if (change.GetSourceId() != guid)
                {
                    var key = change.GetKey();
                    var value = change.GetValue();
                    if (value == null)
                    {
                        this.intSettings.Remove(key);
                    }
                    else
                    {
                        this.intSettings[key] = value.Value;
                    }
                }

            });

        // Same handling, applied to the bool dictionary.
        changeHub.ObserveBoolChanges().Subscribe(change =>
            {
                if (change.GetSourceId() != guid)
                {
                    var key = change.GetKey();
                    var value = change.GetValue();
                    if (value == null)
                    {
                        this.boolSettings.Remove(key);
                    }
                    else
                    {
                        this.boolSettings[key] = value.Value;
                    }
                }

            });

        // Same handling for strings; unlike LoadSingleSetting, a null string removes the key
        // instead of storing a null entry.
        changeHub.ObserveStringChanges().Subscribe(change =>
            {
                if (change.GetSourceId() != guid)
                {
                    var key = change.GetKey();
                    var value = change.GetValue();
                    if (value == null)
                    {
                        this.stringSettings.Remove(key);
                    }
                    else
                    {
                        this.stringSettings[key] = value;
                    }
                }

            });
    }

    /// <summary>
    /// Called by every getter. Because invalidated keys stay in the set, every later read of such a
    /// key runs a database query through ReloadSingleSetting.
    /// </summary>
    private void VerifySubscription(string key)
    {
        bool subscribed;
        lock (subscribedKeys)
        {
            subscribed = subscribedKeys.Contains(key);
        }
        if (subscribed)
        {
            ReloadSingleSetting(key);
        }
    }

    /// <summary>
    /// All four setters keep this order: drop the first row with the key, add a new row with a new
    /// id, update memory, save, then publish. Memory is changed before SaveChanges, so if saving
    /// throws, memory holds the new value while the database does not, and nothing is published.
    /// </summary>
    private void SetBoolValue(string key, bool? value)
    {
        // Trigger setting of value
        WithContext(context =>
        {

            // FirstOrDefault finds at most one row, so only one existing row with this key is
            // removed per write.
            var _ = (from setting in context.Settings 
                     where setting.Key == key 
                     select setting ).FirstOrDefault();

            if(_!= null)
            {
                context.Settings.Remove(_);
            }

            // A null value is stored as null text, which LoadSingleSetting reads back as a missing
            // key.
            var s = new Setting() { 
                            SettingID = Guid.NewGuid(), 
                            Key = key, 
                            Type = SettingType.Bool.ToString(), 
                            Value = (value == null ? null : (value.Value ? "1" : "0")) };

            context.Settings.Add(s);

            if (value == null)
            {
                this.boolSettings.Remove(key);
            }
            else
            {
                this.boolSettings[key] = value.Value;
            }

            context.SaveChanges();

        });
        changeHub.PublishBoolChange(key, value, guid);

    }
    private void SetDateTimeValue(string key, DateTime? value)
    {
        // Trigger setting of value
        WithContext(context =>
        {
            var _ = (from setting in context.Settings where setting.Key == key select setting).FirstOrDefault();

            if (_ != null)
            {
                context.Settings.Remove(_);
            }


            // Written with the invariant culture in the exact pattern LoadSingleSetting parses;
            // the DateTimeKind is not stored, so a value read back has Kind Unspecified.
            context.Settings.Add(new Setting() { SettingID = Guid.NewGuid(), Key = key, Type = SettingType.DateTime.ToString(), Value = value == null ? null : value.Value.ToString("yyyy-MM-dd HH:mm:ss.fffffff", CultureInfo.InvariantCulture) });

            if (value == null)
            {
                this.dateTimeSettings.Remove(key);
            }
            else
            {
                this.dateTimeSettings[key] = value.Value;
            }

            context.SaveChanges();

        });
        changeHub.PublishDateChange(key, value, guid);

    }
    private void SetIntValue(string key, int? value)
    {
        // Trigger setting of value
        WithContext(context =>
        {
            var _ = (from setting in context.Settings where setting.Key == key select setting).FirstOrDefault();

            if (_ != null)
            {
                context.Settings.Remove(_);
            }


            context.Settings.Add(new Setting() { SettingID = Guid.NewGuid(), Key = key, Type = SettingType.Int.ToString(), Value = value == null ? null : value.ToString() });

            if (value == null)
            {
                this.intSettings.Remove(key);
            }
            else
            {
                this.intSettings[key] = value.Value;
            }


            context.SaveChanges();

        });
        changeHub.PublishIntChange(key, value, guid);

    }
    private void SetStringValue(string key, string value)
    {
        // Trigger setting of value
        WithContext(context =>
        {
            var _ = (from setting in context.Settings where setting.Key == key select setting).FirstOrDefault();

            if (_ != null)
            {
                context.Settings.Remove(_);
            }


            context.Settings.Add(new Setting() { SettingID = Guid.NewGuid(), Key = key, Type = SettingType.String.ToString(), Value = value });


            // For null, the key is removed from memory, but a row with a null value is still
            // written.
            if (value == null)
            {
                this.stringSettings.Remove(key);
            }
            else
            {
                this.stringSettings[key] = value;
            }


            context.SaveChanges();

        });
        changeHub.PublishStringChange(key, value, guid);

    }

    /// <summary>
    /// Immutable record of one in-process change: the key, the new value (null meaning the value
    /// was removed) and the guid of the publishing instance.
    /// </summary>
    internal struct SettingChange<T>
    {
        private readonly string key;
        private readonly T value;
        private readonly Guid sourceId;

        public SettingChange(string key, T value, Guid sourceId)
        {
            this.key = key;
            this.value = value;
            this.sourceId = sourceId;
        }

        public Guid GetSourceId()
        {
            return sourceId;
        }

        public string GetKey()
        {
            return key;
        }

        public T GetValue()
        {
            return value;
        }
    }

    /// <summary>
    /// Fans typed changes out in-process through one Rx subject per type and bridges to the host's
    /// service events. Each publish also sends a SettingValueChangeServiceEvent, and incoming
    /// events of that type feed invalidatedKeys.
    /// </summary>
    internal sealed class SettingChangeHub
    {
        private readonly ClientServiceHost host;
        private readonly Subject<SettingChange<int?>> intChanges = new Subject<SettingChange<int?>>();
        private readonly Subject<SettingChange<bool?>> boolChanges = new Subject<SettingChange<bool?>>();
        private readonly Subject<SettingChange<string>> stringChanges = new Subject<SettingChange<string>>();
        private readonly Subject<SettingChange<DateTime?>> dateChanges = new Subject<SettingChange<DateTime?>>();
        private readonly Subject<string> invalidatedKeys = new Subject<string>();

        public SettingChangeHub(ClientServiceHost host)
        {
            this.host = host;
            // Registers OnServiceEvents with the host's subscriber once, when the hub is
            // constructed.
            this.host.GetEventSubscriber().Subscribe(new Action<ServiceEvent[]>(OnServiceEvents), StringResolver.GetString(2036246703), new string[0]);
        }

        public IObservable<string> ObserveInvalidatedKeys()
        {
            return invalidatedKeys;
        }

        /// <summary>
        /// OfType skips events of other types in the batch; each matching event pushes its key to
        /// the invalidation observers.
        /// </summary>
        private void OnServiceEvents(ServiceEvent[] events)
        {
            foreach (var serviceEvent in events.OfType<SettingValueChangeServiceEvent>())
            {
                invalidatedKeys.OnNext(serviceEvent.InvalidatedSettingKey);
            }
        }

        public IObservable<SettingChange<int?>> ObserveIntChanges()
        {
            return intChanges;
        }

        public IObservable<SettingChange<bool?>> ObserveBoolChanges()
        {
            return boolChanges;
        }

        public IObservable<SettingChange<string>> ObserveStringChanges()
        {
            return stringChanges;
        }

        public IObservable<SettingChange<DateTime?>> ObserveDateChanges()
        {
            return dateChanges;
        }

        /// <summary>
        /// Local subscribers run synchronously inside OnNext, before the service event is sent.
        /// </summary>
        public void PublishIntChange(string key, int? value, Guid sourceId)
        {
            intChanges.OnNext(new SettingChange<int?>(key, value, sourceId));
            PublishInvalidation(key, sourceId);
        }

        /// <summary>
        /// The event sent carries only the key; sourceId is not included.
        /// </summary>
        private void PublishInvalidation(string key, Guid sourceId)
        {
            IEventPublisher publisher = host.GetEventPublisher();
            publisher.Publish(new SettingValueChangeServiceEvent(key), false);
        }

        public void PublishBoolChange(string key, bool? value, Guid sourceId)
        {
            boolChanges.OnNext(new SettingChange<bool?>(key, value, sourceId));
            PublishInvalidation(key, sourceId);
        }

        public void PublishDateChange(string key, DateTime? value, Guid sourceId)
        {
            dateChanges.OnNext(new SettingChange<DateTime?>(key, value, sourceId));
            PublishInvalidation(key, sourceId);
        }

        public void PublishStringChange(string key, string value, Guid sourceId)
        {
            stringChanges.OnNext(new SettingChange<string>(key, value, sourceId));
            PublishInvalidation(key, sourceId);
        }
    }

    /// <summary>
    /// Rows store these names as text and are parsed by name, so renaming a member makes existing
    /// rows unreadable. DBServiceOperation is fixed at 10, and StringSet has no case in
    /// LoadSingleSetting.
    /// </summary>
    internal enum SettingType
    {
        Int,
        Bool,
        String,
        DateTime,
        StringSet,
        DBServiceOperation = 10
    }
}
