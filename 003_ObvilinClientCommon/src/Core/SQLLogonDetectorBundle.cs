/*
 * Watches the Windows Application event log for SQL Server logon events and passes them on as
 * observations to the listener given to StartObserver. The OS version decides which of two
 * watchers runs. On major version 6 or higher, an EventLogWatcher uses an XPath query for event
 * IDs 18453, 18454 and 18456. On version 5.2, an EventLog EntryWritten handler is used. Both
 * watchers drop events whose address is not IPv4. Both unhook when the listener's cancellation
 * token fires. Rules then filter observations by enabled flag and an optional account list, and
 * both sides of that comparison are lowercased.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Xml.Xsl;
using Obvilin.ProviderInterface;
using Cydalor.Text;

namespace Obvilin.ClientCommon.Core {
  [Detector(DetectorPriority.List)]
  public class SQLLogonDetectorBundle : IDetector<SQLLogonDetectorBundle.SQLLogonDetectorRule,
      SQLLogonDetectorObservation> {
    #region creation

    public SQLLogonDetectorBundle() {
    }

    public void UseLocation(String pathToDetectorFolder) {
      //don't need this information
    }

    #endregion

    #region IDetector implementation

    public String FriendlyDetectorName {
      get { return "SQL Logon Detector"; }
    }

    /// <summary>
    /// Returns a single example rule that is disabled, so it has no effect until enabled. Its
    /// Accounts stays null, so once enabled it matches every user.
    /// </summary>
    public SQLLogonDetectorRule[] GetDefaultRules() {
      SQLLogonDetectorRule firstRule = new SQLLogonDetectorRule {
          Name = "3 Failed Logins (Example)",
          Priority = 1,
          IsEnabled = false,
          TriggerWindow = TimeSpan.FromMinutes (30),
          OccurrencesCount = 5,
          LockoutDuration = TimeSpan.FromHours (2),
      };
      return new SQLLogonDetectorRule[] {
          firstRule,
      };
    }

    public String DetectorType {
      get { return "SQL Logon"; }
    }

    public string ObservationType {
      get { return "App"; }
    }

    /// <summary>
    /// Always returns an empty array, so observations carry no extra formatted fields.
    /// </summary>
    public KeyValuePair<string, string>[] FormatObservationInfo (SQLLogonDetectorObservation observation)
    {
      var list = new List<KeyValuePair<string, string>>();
      return list.ToArray();
    }
    
    public String UserOrOtherOriginDescription(SQLLogonDetectorObservation observation) {
      return observation.User;
    }
    
    /// <summary>
    /// Always yields exactly one "Accounts" pair. For example, Accounts {"sa","admin"} gives "sa,
    /// admin", and a null list gives a null value.
    /// </summary>
    public KeyValuePair<String, String>[] FormatRuleInfo (SQLLogonDetectorRule rule)
    {
      var list = new List<KeyValuePair<String, String>>();
      var accounts = rule.Accounts;
      if (accounts != null)
        list.Add (new KeyValuePair<string, string>("Accounts", String.Join(", ", accounts)));
      else
        list.Add (new KeyValuePair<string, string>("Accounts", null));
      return list.ToArray();
    }

    public String FormatCompositeAccountName(SQLLogonDetectorObservation observation) {
      return observation.User;
    }

    public String GetAccessReportFormattedExtra (SQLLogonDetectorObservation observation)
    {
      return null;
    }

    public void StartObserver(IDetectorObservationListener<SQLLogonDetectorObservation> observationListener)
    {
      StartAppropriateListener (observationListener);
    }

    /// <summary>
    /// A disabled rule never matches. With a null or empty Accounts list, any user matches.
    /// Otherwise the lowercased user must appear in the list, which the Accounts setter has also
    /// lowercased; for example, rule "SA" and user "SA" both become "sa".
    /// </summary>
    public bool RuleMatchesObservation (SQLLogonDetectorRule rule, SQLLogonDetectorObservation observation)
    {
      bool good = rule.IsEnabled;
      if (rule.Accounts != null && rule.Accounts.Any())
        good &= rule.Accounts.Contains(observation.User.ToLowerInvariant());
      return good;
    }

    /// <summary>
    /// Available when either watcher accepts the current OS version: 5.2, or major version 6 and
    /// above.
    /// </summary>
    public ProviderAvailabilityResult CanRunInEnvironment {
      get {
          var ok = _listener2008.CanRunInEnvironment || _listener2003.CanRunInEnvironment;
          if ( !ok)
            return ProviderAvailabilityResult.IsUnavailableBecause ("Unsupported version of Windows", new DiagnosticMessage[0]);
          return ProviderAvailabilityResult.IsAvailable;
      }
    }


    public String UsageWarning {
      get {
        return "This detector should only be turned on by administrators and should not be used without a VPN in place.";
      }
    }

    #endregion

    #region Unique Methods
    
    /// <summary>
    /// Prefers the 2008 watcher when both could run. If neither can run, nothing is started and no
    /// observations are ever recorded.
    /// </summary>
    public void StartAppropriateListener (IDetectorObservationListener<SQLLogonDetectorObservation> listener)
    {
      if (_listener2008.CanRunInEnvironment)
        _listener2008.Start (listener);
      else if (_listener2003.CanRunInEnvironment)
        _listener2003.Start (listener);
      else
        return;
    }

    /// <summary>
    /// Always false, so no observation is dropped as a duplicate or for any other reason.
    /// </summary>
    public Boolean IsIgnorableDuplicate (SQLLogonDetectorObservation earlierObservation, SQLLogonDetectorObservation laterObservation)
    {
      return false;
    }

    public Boolean IsIgnorableOtherReason (SQLLogonDetectorObservation observation)
    {
      return false;
    }
    
    #endregion

    #region observer

    /// <summary>
    /// Both watchers are created with the bundle. Only the one chosen in StartAppropriateListener
    /// is ever started.
    /// </summary>
    private Listener2003 _listener2003 = new Listener2003();
    private Listener2008 _listener2008 = new Listener2008();

    /// <summary>
    /// Uses the classic EventLog API, for systems where the EventLogWatcher path is not chosen.
    /// </summary>
    private class Listener2003
    {
      public Boolean CanRunInEnvironment {
        get {
          Version current = Environment.OSVersion.Version;
          // Matches version 5.2 only.
          return current.Major == 5 && current.Minor == 2;
        }
      }

      private EventLog _eventLog;
      private IDetectorObservationListener <SQLLogonDetectorObservation> _listener;

      /// <summary>
      /// Make returns null for entries it does not turn into an event, and those entries are
      /// ignored. Events whose address is unparseable or not IPv4 (for example IPv6) are dropped
      /// too.
      /// </summary>
      private void EventLogOnEntryWritten (Object sender, EntryWrittenEventArgs entryWrittenEventArgs)
      {
        SQLFailureEvent2003 asEvent = SQLFailureEvent2003.Make (entryWrittenEventArgs.Entry);
        if (asEvent == null)
          return;
        IPAddress address = IPInterning.TryParse (asEvent.IPAddress);
        if(address == null || address.AddressFamily != AddressFamily.InterNetwork)
          return;
        SQLLogonDetectorObservation observation = new SQLLogonDetectorObservation (asEvent);
        _listener.RecordObservation (observation);
      }

      /// <summary>
      /// Stores the listener, hooks the handler and registers unhooking on the token.
      /// EnableRaisingEvents is set last, so no entry arrives before the cleanup is registered.
      /// </summary>
      public void Start (IDetectorObservationListener<SQLLogonDetectorObservation> observationListener) {
        _listener = observationListener;
        var token = _listener.CancellationToken;
        _eventLog = new EventLog ("Application");
        _eventLog.EntryWritten += EventLogOnEntryWritten;
        token.Register (() => {
          _eventLog.EnableRaisingEvents = false;
          _eventLog.EntryWritten -= EventLogOnEntryWritten;
        });
        _eventLog.EnableRaisingEvents = true;
      }
    }

    private class Listener2008
    {
      public Boolean CanRunInEnvironment {
        get {
          Version current = Environment.OSVersion.Version;
          // Any major version 6 or above qualifies.
          return current.Major >= 6;
        }
      }

  //18456: failed logon
  //18454: logon succeeded
  //18453: logon succeeded
      private const String queryXML = @"<QueryList><Query Id=""0"" Path=""Application""><Select Path=""Application"">*[System[(EventID=18454 or EventID=18453 or EventID=18456)]]</Select></Query></QueryList>";
      
      private IDetectorObservationListener <SQLLogonDetectorObservation> _listener;

      /// <summary>
      /// Restricts the watcher to the Application log and to the three event IDs listed above.
      /// </summary>
      private System.Diagnostics.Eventing.Reader.EventLogQuery query =
        new System.Diagnostics.Eventing.Reader.EventLogQuery ("Application", System.Diagnostics.Eventing.Reader.PathType.LogName, queryXML);

      public void Start (IDetectorObservationListener<SQLLogonDetectorObservation> observationListener)
      {
        _listener = observationListener;
        var token = _listener.CancellationToken;
        // The watcher is local, so only the cancellation callback keeps a reference that can
        // disable it.
        var watcher = new System.Diagnostics.Eventing.Reader.EventLogWatcher (query);
        watcher.EventRecordWritten += OnWatcherOnEventRecordWritten;
        token.Register (() => {
          watcher.Enabled = false;
          watcher.EventRecordWritten -= OnWatcherOnEventRecordWritten;
        });
        watcher.Enabled = true;
      }

      /// <summary>
      /// A record-less callback is only logged, and only when it carries an exception. Records from
      /// other providers, records that fail to parse, and non-IPv4 addresses are all dropped.
      /// </summary>
      private void OnWatcherOnEventRecordWritten (Object sender, System.Diagnostics.Eventing.Reader.EventRecordWrittenEventArgs args)
      {
        if (args.EventRecord == null)
        {
          if (args.EventException != null)
          {
            wLog2.Log (String.Format("Received EventException \"{0}\" on 2008 event at {1} UTC", args.EventException, DateTime.UtcNow), 2);
          }
          return;
        }
        // The case-insensitive prefix check filters on provider, so records from any other source
        // are ignored.
        if ( !args.EventRecord.ProviderName.StartsWith ("Microsoft-Windows-SQLServer", StringComparison.OrdinalIgnoreCase))
          return;
        SQLFailureEvent2008 asEvent = null;
        try {
          // Any exception while parsing the XML is swallowed, which leaves asEvent null and skips
          // the record.
          asEvent = new SQLFailureEvent2008 (args.EventRecord.ToXml());
        } catch {}
        if (asEvent == null)
          return;
        IPAddress address = IPInterning.TryParse (asEvent.IPAddress);
        if(address == null || address.AddressFamily != AddressFamily.InterNetwork)
          return;
        SQLLogonDetectorObservation observation = new SQLLogonDetectorObservation (asEvent);
        // Every accepted event is logged at INFO before it is recorded.
        wLog2.Log (String.Format("Received 2008 failure event for IP {0} at {1} UTC", observation.IPAddress, DateTime.UtcNow), wLog2.INFO);
        _listener.RecordObservation (observation);
      }
    }
    #endregion

    #region rule subtype

    /// <summary>
    /// Extends the base rule with an account filter.
    /// </summary>
    public class SQLLogonDetectorRule : BaseRule {
      #region accounts

      private String[] _accounts;

      [ExtraInfo ("Accounts", "accounts")]
      public String[] Accounts {
        get { return _accounts; }
        set {
          // Lowercases every entry when set. A null value stays null, which RuleMatchesObservation
          // treats as matching any user.
          _accounts = value == null ? null : value.Select (str => str.ToLowerInvariant()).ToArray();
        }
      }
       
      #endregion
    }
    #endregion
  }
}
