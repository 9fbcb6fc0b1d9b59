/*
 * Detects Exchange transport SMTP events. A nested listener watches the Application event log for
 * event 1035 from two MSExchange transport providers. It parses each record into an
 * SMTPFailureEvent2008, drops records that lack an IPv4 address and passes an observation to the
 * host listener. Rules may carry a connector list, stored lower-cased, which
 * RuleMatchesObservation compares with the observation's lower-cased connector. StartObserver
 * starts the listener only when the OS major version is 6 or higher, the same test that
 * CanRunInEnvironment reports.
 */
using Obvilin.ProviderInterface;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Diagnostics.Eventing.Reader;
using System.Linq;
using System.Net.Sockets;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Threading;

namespace Obvilin.ClientCommon.Core {
    [Detector(1)]
    public class SMTPExchangeDetectorBundle : IDetector<SMTPExchangeDetectorBundle.SMTPExchangeDetectorRule, SMTPExchangeDetectorObservation> {
        /// <summary>
        /// One listener instance serves both the environment check and Start.
        /// </summary>
        private Listener2008 _listener2008 = new Listener2008();

        public SMTPExchangeDetectorBundle() {
        }

        public string UsageWarning {
            get { return null; }
        }

        public string FriendlyDetectorName {
            get { return Program.StringResources.detectorSMTP_detectorFriendlyName; }
        }

        public class SMTPExchangeDetectorRule : BaseRule {
            private string[] _connectors;

            public SMTPExchangeDetectorRule()
                : base() {
            }

            [ExtraInfo("Connectors", "connectors")]
            public string[] Connectors {
                get { return this._connectors; }
                set {
                    // Lower-casing on set makes connector matching case-insensitive; null stays
                    // null.
                    this._connectors = value == null ? null : value.Select(str => str.ToLowerInvariant()).ToArray();
                }
            }
        }

        public SMTPExchangeDetectorRule[] GetDefaultRules() {
            // The single default rule triggers on 2 occurrences within 25 hours and locks out for
            // 2 hours.
            SMTPExchangeDetectorRule rule3 = new SMTPExchangeDetectorRule {
                Name = Program.StringResources.rulesDefault_excessivePSRemoting,
                Priority = 1,
                IsEnabled = true,
                TriggerWindow = TimeSpan.FromHours(25),
                OccurrencesCount = 2,
                LockoutDuration = TimeSpan.FromHours(2)
            };

            return new[] { rule3 };
        }

        public string DetectorType {
            get { return "smtpNetworkDetectorName"; }
        }

        public string ObservationType {
            get { return "logonAttempts"; }
        }

        /// <summary>
        /// Returns an empty array for every observation.
        /// </summary>
        public KeyValuePair<string, string>[] FormatObservationInfo(SMTPExchangeDetectorObservation observation) {
            List<KeyValuePair<string, string>> listOfStrings = new List<KeyValuePair<string, string>>();

            return listOfStrings.ToArray();
        }

        public string UserOrOtherOriginDescription(SMTPExchangeDetectorObservation observation) {
            // The connector stays null when the event's first data item was not SMTPSubmit.
            return observation.SMTPConnector;
        }

        public KeyValuePair<string, string>[] FormatRuleInfo(SMTPExchangeDetectorRule rule) {
            List<KeyValuePair<string, string>> listOfStrings = new List<KeyValuePair<string, string>>();

            if (rule.Connectors != null) {
                listOfStrings.Add(new KeyValuePair<string, string>("Connectors", string.Join(", ", rule.Connectors)));
            } else {
                listOfStrings.Add(new KeyValuePair<string, string>("Connectors", null));
            }

            return listOfStrings.ToArray();
        }

        public string FormatCompositeAccountName(SMTPExchangeDetectorObservation observation) {
            // Always the empty string, because the observation constructor sets User that way.
            return observation.User;
        }

        public string GetAccessReportFormattedExtra(SMTPExchangeDetectorObservation observation) {
            return null;
        }

        public void UseLocation(string pathToDetectorFolder) {
        }

        public void StartObserver(IDetectorObservationListener<SMTPExchangeDetectorObservation> observationListener) {
            StartAppropriateListener(observationListener);
        }

        public bool RuleMatchesObservation(SMTPExchangeDetectorRule rule, SMTPExchangeDetectorObservation observation) {
            // A null or empty connector list matches every connector; otherwise the match is exact
            // after lower-casing. For example, a rule set to "Default FE" is stored as "default
            // fe" and matches an observation whose connector is "DEFAULT fe".
            return rule.IsEnabled
                && (rule.Connectors == null || !rule.Connectors.Any() || rule.Connectors.Contains(observation.SMTPConnector.ToLowerInvariant()));
        }

        public ProviderAvailabilityResult CanRunInEnvironment {
            get {
                bool isEnv = this._listener2008.CanRunInEnvironment;
                if (!isEnv) {
                    return ProviderAvailabilityResult.IsUnavailableBecause(
                        Program.StringResources.PowerShellLogging_ProviderUnavaliableBecauseUnwiseOSVersion);
                }
  
                return ProviderAvailabilityResult.IsAvailable;
            }
        }

        public void StartAppropriateListener(IDetectorObservationListener<SMTPExchangeDetectorObservation> listener) {
            // When the environment check fails, no listener starts and no error is raised.
            if (this._listener2008.CanRunInEnvironment) {
                this._listener2008.Start(listener);
            }
        }

        /// <summary>
        /// No observation is treated as a duplicate.
        /// </summary>
        public bool IsIgnorableDuplicate(SMTPExchangeDetectorObservation earlierObservation, SMTPExchangeDetectorObservation laterObservation) {
            return false;
        }

        public bool IsIgnorableOtherReason(SMTPExchangeDetectorObservation observation) {
            return false;
        }

        private class Listener2008 {
            /// <summary>
            /// Selects Application log events with ID 1035 whose provider is either of the two
            /// transport providers.
            /// </summary>
            private const string queryXML =
@"<QueryList><Query Id=""0"" Path=""Application""><Select Path=""Application"">*[System[(Provider[@Name='MSExchangeTransport' or @Name='MSExchangeFrontEndTransport'] and (EventID=1035))]]</Select></Query></QueryList>";

            private IDetectorObservationListener<SMTPExchangeDetectorObservation> _listener;

            EventLogQuery query =
                new EventLogQuery("Application",
                PathType.LogName,
                queryXML);

            public Listener2008() {
            }

            public bool CanRunInEnvironment {
                get {
                    Version osVersion = Environment.OSVersion.Version;
                    return osVersion.Major >= 6;
                }
            }

            public void Start(IDetectorObservationListener<SMTPExchangeDetectorObservation> observationListener) {
                this._listener = observationListener;
                // Cancelling the host's token disables the watcher and unhooks the handler.
                var ct = _listener.CancellationToken;

                // Each call to Start creates a new watcher and replaces _listener.
                EventLogWatcher watcher = new EventLogWatcher(query);
                watcher.EventRecordWritten += OnWatcherOnEventRecordWritten;
                ct.Register(() => {
                    watcher.Enabled = false;
                    watcher.EventRecordWritten -= OnWatcherOnEventRecordWritten;
                });
                // Enabled only after the handler is attached, so no record arrives without a
                // handler.
                watcher.Enabled = true;
            }

            private void OnWatcherOnEventRecordWritten(object sender, EventRecordWrittenEventArgs args) {
                // A null record with an exception is logged at level 2; a null record without one
                // is dropped silently.
                if (args.EventRecord == null) {
                    if (args.EventException != null) {
                        wLog2.Log(string.Format("SMTPExchangeListener.L2008.OnWatcherOnEventRecordWritten, ignoring: error: {0}, at {1}", args.EventException, DateTime.UtcNow), 2);
                    }
                    return;
                }

                SMTPFailureEvent2008 e = null;
                // Parse failures, such as a missing element, a bad number or date, or too few data
                // items, drop the record.
                try {
                    e = new SMTPFailureEvent2008(args.EventRecord.ToXml(), args.EventRecord.FormatDescription());
                } catch {
                    // records that cannot be parsed are ignored
                }

                if (e == null) {
                    return;
                }

                // Only IPv4 addresses pass; IPv6, unparsable or null addresses end processing
                // here.
                var ipaddr = IPInterning.TryParse(e.IPAddress);
                if (ipaddr == null || ipaddr.AddressFamily != AddressFamily.InterNetwork) {
                    return;
                }
                // The constructor parses the address again to set the observation's IPAddress.
                SMTPExchangeDetectorObservation observation = new SMTPExchangeDetectorObservation(e);
                wLog2.Log(string.Format("SMTPExchangeListener.Listener2008.OnWatcherOnEventRecordWritten, recording: {0}, at {1}", observation.IPAddress, DateTime.UtcNow));
                _listener.RecordObservation(observation);
            }
        }
    }
}
