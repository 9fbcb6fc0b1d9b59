/*
 * A debugging settings panel. Once it has a universe, it loads the tracing, debug-on-launch and
 * manual-mode checkboxes, binds the log list to the application's shared log collection and
 * listens for changes to that collection. The view scrolls to the newest entry only while
 * following is on and the panel is visible. The other handlers write checkbox states back, force a
 * report send, or insert a batch of sample observations with linked country records. The log
 * subscription is dropped when the panel leaves its visual parent.
 */
using System;
using System.Linq;
using System.Net;
using System.Windows;

namespace Obvilin.Client.Wpf.UserControls
{
    public partial class ucDebug : SettingsControlWithUniverse
    {
        private Universe _universe;

        public ucDebug()
        {
            InitializeComponent();
        }

        /// <summary>
        /// A null VisualParent means the control has left the tree, so its handler is removed from
        /// the application-wide log collection.
        /// </summary>
        protected override void OnVisualParentChanged(DependencyObject oldParent)
        {
            base.OnVisualParentChanged(oldParent);
            if (this.VisualParent == null)
            {
                App app = System.Windows.Application.Current as App;
                app.AllLogs.CollectionChanged -= OnAppOnAllLogsCollectionChanged;
            }
        }

        /// <summary>
        /// The button and trace handlers read _universe, so this must run before either is used.
        /// </summary>
        internal override void SetUniverse(Universe universe)
        {
            _universe = universe;
            App app = Application.Current as App;
            var settings = new Core.Settings(universe.RepositoryFactory);

            checkBoxTrace.IsChecked = settings.DiagnosticsTracingEnabled;
            checkDebug.IsChecked = Core.CurrentService.AskToDebugWhenLaunching;
            checkManualMode.IsChecked = ClientCommon.Core.ManualMode.CurrentIsManualModelValue.Value;

            // The list shows the read-only view, but change notifications are taken from AllLogs
            // itself.
            var list = app.AllLogs.ReadOnlyObservableCollection;
            listLog.ItemsSource = list;
            this.IsVisibleChanged += (sender, args) =>
            {
                if (IsVisible)
                {
                    ScrollToEnd();
                }
            };
            this.SizeChanged += (sender, args) =>
            {
                ScrollToEnd();
            };
            app.AllLogs.CollectionChanged += OnAppOnAllLogsCollectionChanged;
        }

        /// <summary>
        /// Hidden panels skip the scroll; IsVisibleChanged scrolls once they become visible again.
        /// </summary>
        private void OnAppOnAllLogsCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs args)
        {
            if (!IsVisible)
                return;
            ScrollToEnd();
        }

        /// <summary>
        /// Mirrors the follow checkbox; it stays false until the box is checked, so by default
        /// nothing scrolls.
        /// </summary>
        bool _follow = false;

        /// <summary>
        /// The scroll is queued on the dispatcher so it runs after the list has the new item.
        /// Emptiness and _follow are checked again at that time, because the list or the box may
        /// have changed in between.
        /// </summary>
        private void ScrollToEnd()
        {
            if (_follow)
            {
                Dispatcher.BeginInvoke((Action)(() =>
                {
                    if (listLog.Items.IsEmpty)
                        return;
                    if (_follow)
                    {
                        listLog.ScrollIntoView(listLog.Items[listLog.Items.Count - 1]);
                    }
                }));
            }
        }

        /// <summary>
        /// GetValueOrDefault turns an indeterminate (null) box into false.
        /// </summary>
        private void checkFollow_Checked(object sender, RoutedEventArgs e)
        {
            _follow = checkFollow.IsChecked.GetValueOrDefault();
            ScrollToEnd();
        }

        private void checkDebug_Checked(object sender, RoutedEventArgs e)
        {
            Core.CurrentService.AskToDebugWhenLaunching = checkDebug.IsChecked.GetValueOrDefault();
        }

        private void buttonSendReports_Click(object sender, RoutedEventArgs e)
        {
            _universe.ServiceEventsPublisher.SendEvent(new ForceReportTimerSenderServiceEvent(), false);
        }

        private void CheckBoxTrace_OnChecked(object sender, RoutedEventArgs e)
        {
            var settings = new Core.Settings(_universe.RepositoryFactory);
            settings.DiagnosticsTracingEnabled = checkBoxTrace.IsChecked.GetValueOrDefault();
        }

        private void buttonCreateObservationsForManual_Click(object sender, RoutedEventArgs e)
        {
            // The start point is five days before now, in UTC.
            var twoDaysAgo = DateTime.UtcNow.AddDays(-5);
            var countryMetaDetector = ClientCommon.Core.AllKnownDetectors.GetDetectorByName("CountryLocationMeta");
            var sourceDetector = ClientCommon.Core.AllKnownDetectors.GetDetectorByName("FailedSshUserDetector");
            var rnd = new Random();
            var observations = new System.Collections.Generic.List<IDetectorObservation>();
            // Nine addresses ending .0 to .8. Because rnd.Next(1, 8) picks indexes 1 to 7, the .0
            // and .8 addresses are never used.
            var ips = Enumerable.Range(0, 9).Select(x => IPAddress.Parse("12.34.56." + x)).ToArray();
            // If a field name is missing, First throws. If the field has another type, the as cast
            // yields null.
            var osField = sourceDetector.ObservationFields.First(x => x.Name == "OS") as DetectorExtraStringFieldInfo;
            var agentIdField = sourceDetector.ObservationFields.First(x => x.Name == "AgentId") as DetectorExtraIntegerFieldInfo;
            var countryField = countryMetaDetector.ObservationFields.First(x => x.Name == "Country") as DetectorExtraStringFieldInfo;
            var observationTypeField = countryMetaDetector.ObservationFields.First(x => x.Name == "ObservationType") as DetectorExtraStringFieldInfo;
            var observationIDField = countryMetaDetector.ObservationFields.First(x => x.Name == "ObservationID") as DetectorExtraIntegerFieldInfo;

            // Makes 120 observations one minute apart, each shifted by 0 to 59 seconds. For
            // example, i = 3 lands at start + 3 min + 42 s. About 30% are successes, and about
            // half get agent id 10 while the rest get 3.
            for (int i = 0; i < 120; i++)
            {
                var ip = ips[rnd.Next(1, 8)];
                var time = twoDaysAgo.AddMinutes(i);
                time = time.AddSeconds(rnd.Next(0, 60));
                var success = rnd.NextDouble() < 0.3;
                // This fourth argument is read back below as UserName, so the random text becomes
                // the user name of the linked copies.
                var text = "some observation text " + rnd.Next(0, 10);
                var observation = new DetectorObservation(ip, time, success, text, sourceDetector.ObservationTypeName, sourceDetector.ObservationFields);
                observation.ExtraInfo[osField] = "Linux";
                observation.ExtraInfo[agentIdField] = (long?)(rnd.NextDouble() < 0.5 ? 10 : 3);
                observations.Add(observation);
            }

            // The callback gets each stored observation paired with its new id. For each one it
            // builds a country record with the same address, time, success and user name, country
            // DE, and the source's type and id as a link back.
            sourceDetector.ObservationStore.InsertObservation(observations.ToArray(),
                ids =>
                {
                    var created = new System.Collections.Generic.List<IDetectorObservation>();
                    foreach (var item in ids)
                    {
                        var origObs = item.Key;
                        var id = item.Value;
                        var other = new DetectorObservation(origObs.SourceIPAddress, origObs.UTCTimestamp,
                            origObs.IsSuccess, origObs.UserName, countryMetaDetector.ObservationTypeName,
                            countryMetaDetector.ObservationFields);
                        other.ExtraInfo[countryField] = "DE";
                        other.ExtraInfo[observationTypeField] = origObs.ObservationType;
                        other.ExtraInfo[observationIDField] = (long?)id;
                        created.Add(other);
                    }
                    // Passes no callback, so nothing waits for the ids of these records.
                    countryMetaDetector.ObservationStore.InsertObservation(created.ToArray(), null);

                    // Queued on the dispatcher so the message box shows on the UI thread,
                    // whichever thread runs the callback.
                    this.Dispatcher.BeginInvoke((Action)(() =>
                    {
                        MessageBox.Show("Done.");
                    }));
                });
            return;
        }

        private void checkManualMode_Unchecked(object sender, RoutedEventArgs e)
        {
            ClientCommon.Core.ManualMode.SetIsManualMode(false);
        }

        private void checkManualMode_Checked(object sender, RoutedEventArgs e)
        {
            ClientCommon.Core.ManualMode.SetIsManualMode(true);
        }
    }
}
