/*
 * Loads the general rule settings into checkboxes and an RDP port box, saves them back, and
 * announces the change as database-change events. It also shows how many detectors are currently
 * in the matching phase. Every known detector starts as Idle, then takes its phase from
 * matching-phase events, which are applied on the dispatcher thread. All detectors return to Idle
 * when the service state becomes unknown, stopping or stopped. The RDP controls depend on whether
 * the special detector file exists, and that check reruns on load and whenever the application or
 * settings window is activated. SetUniverse must run before the handlers that read _universe or
 * _detectorMatchingStatus.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Obvilin.Client.Core;
using Obvilin.ClientCommon.Core;

namespace Obvilin.Client.Wpf.UserControls
{
	public partial class ucRulesGeneral : SettingsControlWithUniverse
	{
		Universe _universe;
		/// <summary>
		/// Maps a detector name to its last reported phase. Indexer assignment in
		/// PerformMatchingPhaseChanged adds any name that was not in the metadata.
		/// </summary>
		Dictionary<string, MatchingPhase> _detectorMatchingStatus;

		public ucRulesGeneral()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Hold the persisted values, not the live checkbox state, so the RDP warning reflects what
		/// is saved until the next save or reload.
		/// </summary>
		bool _savedIsRDPDismissed = false;
		bool _savedEnableRDPDetection = false;

		internal override void SetUniverse(Universe universe)
		{
			_universe = universe;

			// find out what matching phases the various detectors have
			AllKnownDetectors.DetectorMetadata[] metadatas = AllKnownDetectors.GetAllMetadataInDetectorOrder();
			// Every detector starts Idle, so the label is empty until the service reports a phase.
			_detectorMatchingStatus = metadatas.ToDictionary(m => m.DetectorName, m => MatchingPhase.Idle);
			UpdateMatchingPhaseStatus();

			// The inquiry is sent after subscribing, so a reply published in answer to it reaches
			// HandleMatchingPhaseChanged.
			CurrentService.ChangedState += CurrentServiceOnChangedState;

			// subscribe to further events
			_universe.ServiceEventsSubscriber.SubscribeToEvent(HandleMatchingPhaseChanged, StringResolver.GetString(2036221662), new string[0]);

			// ask for the current status
			_universe.ServiceEventsPublisher.SendEvent(new MatchingPhaseInquiryServiceEvent(), false);

			LoadShowSettings();

			this.SettingsWindow.Activated += SettingsWindowOnActivated;
			Application.Current.Activated += AppActivated;
		}

		void CurrentServiceOnChangedState(CurrentServiceState state)
		{
			switch (state)
			{
				case CurrentServiceState.Unknown:
				case CurrentServiceState.Stopping:
				case CurrentServiceState.Stopped:
					// clear it
					Dispatcher.BeginInvoke((Action)(() => PerformMatchingPhaseChanged(new[] { new MatchingPhaseChangedServiceEvent(null) })));
					break;
			}
		}

		void PerformMatchingPhaseChanged(IEnumerable<MatchingPhaseChangedServiceEvent> events)
		{
			// Only the first event of a batch is applied. An empty batch just recomputes the
			// label.
			var e = events.FirstOrDefault();
			if (e != null)
			{
				// Detectors missing from a non-null map keep their previous phase.
				var d = e.PerDetectorMatchingPhaseInfo;
				if (d == null)
				{
					// stale; nobody's matching anything
					foreach (string key in _detectorMatchingStatus.Keys.ToArray())
						_detectorMatchingStatus[key] = MatchingPhase.Idle;
				}
				else
				{
					// set all the values we know about
					foreach (var kvp in d)
						_detectorMatchingStatus[kvp.Key] = kvp.Value;
				}
			}
			UpdateMatchingPhaseStatus();
		}

		void HandleMatchingPhaseChanged(ServiceEvent[] obj)
		{
			var evts = obj.OfType<MatchingPhaseChangedServiceEvent>();
			// evts is a lazy OfType query, so it is enumerated only when the delegate runs on the
			// dispatcher thread.
			Dispatcher.BeginInvoke((Action<IEnumerable<MatchingPhaseChangedServiceEvent>>)PerformMatchingPhaseChanged, evts);
		}

		void UpdateMatchingPhaseStatus()
		{
			// a detector is considered to be matching if it's in the matching state
			int countMatching = _detectorMatchingStatus.Count(kvp => kvp.Value == MatchingPhase.Matching);
			// Counts of 1 and 3 read "1 detector is currently matching" and "3 detectors are
			// currently matching"; a count of 0 clears the label.
			labelMatchingStatus.Content = countMatching <= 0 ? "" : (countMatching + " " + (countMatching == 1 ? "detector is" : "detectors are") + " currently matching");
		}

		void AppActivated(object sender, EventArgs e)
		{
			ReenableRDPDetector();
		}

		void SettingsWindowOnActivated(object sender, EventArgs eventArgs)
		{
			ReenableRDPDetector();
		}

		public override void ProvideStatus()
		{
			base.ProvideStatus();

			// On other Windows versions the status is left as base.ProvideStatus set it.
			if (RDPSpecialDetectorManager.HasRightWindowsVersionToUseSpecialDetector)
			{
				// view special message if it's reasonable for the user to want
				// and they haven't dismissed it
				bool showWarning = !_savedEnableRDPDetection && !_savedIsRDPDismissed;
				if (showWarning)
					UpdateStatus("Please configure Obvilin Detectors to match protected RDP traffic.", "Windows Firewall will block it by default", new SolidColorBrush(Color.FromRgb(202, 145, 0)), new SolidColorBrush(Colors.White));
				else
					HideStatus();

				panelRDPWarning.Visibility = showWarning ? Visibility.Visible : Visibility.Collapsed;
			}
		}
		private void UserControl_Loaded(object sender, RoutedEventArgs e)
		{
			panelRDP.Visibility = RDPSpecialDetectorManager.HasRightWindowsVersionToUseSpecialDetector ? Visibility.Visible : Visibility.Collapsed;

			ReenableRDPDetector();
		}

		void ReenableRDPDetector()
		{
			// fetch the path to that file
			string path = RDPSpecialDetectorManager.PathToSpecialRDPDetector;

			// check just the presence of the file
			bool hasSpecialDetectorFile = File.Exists(path);
			// Only the file's presence is checked, not its contents.
			labelRDPDisabledNotFound.Visibility = (!hasSpecialDetectorFile ? Visibility.Visible : Visibility.Collapsed);

			// toggle the customization controls according to it
			chkBoxRDP.IsEnabled = hasSpecialDetectorFile;
			// The port box follows the file check even when chkBoxRDP is unchecked. The checkbox
			// handlers only change it when the box is toggled.
			textRDPPort.IsEnabled = hasSpecialDetectorFile;

			ProvideStatus();
		}

		void LoadShowSettings()
		{
			// btnCancel_Click reuses this to discard unsaved edits by rereading the stored values.
			var s = new Settings(_universe.RepositoryFactory);
			chkBoxReset.IsChecked = s.ResetFailCountOnSuccessfulLogin;
			chkBoxCoalesce.IsChecked = s.CoalesceWinlogonNetworkSuccess;
			chkBoxRDP.IsChecked = s.EnableTrafficBasedRDPDetection;
			textRDPPort.Text = s.RDPPort.ToString();
			_savedIsRDPDismissed = s.TrafficBasedRDPDetectionDismissed;
			_savedEnableRDPDetection = s.EnableTrafficBasedRDPDetection;

			ProvideStatus();
		}

		private void btnCancel_Click(object sender, RoutedEventArgs e)
		{
			LoadShowSettings();
		}

		private void btnSave_Click(object sender, RoutedEventArgs e)
		{
			var s = new Settings(_universe.RepositoryFactory);
			// An indeterminate checkbox falls back to true only for the reset option and to false
			// for the others.
			s.ResetFailCountOnSuccessfulLogin = chkBoxReset.IsChecked.GetValueOrDefault(true);
			s.CoalesceWinlogonNetworkSuccess = chkBoxCoalesce.IsChecked.GetValueOrDefault(false);
			s.EnableTrafficBasedRDPDetection = chkBoxRDP.IsChecked.GetValueOrDefault(false);
			s.RDPPort = ClampRDPPort(textRDPPort.Text);
			// The dismissal is only ever set to true here, never cleared.
			if (checkDontShowRDP.IsChecked.GetValueOrDefault(false))
			{
				// just save this value if the user checked the box...
				// so that the next click on the button doesn't remove it again
				s.TrafficBasedRDPDetectionDismissed = true;
			}

			_universe.ServiceEventsPublisher.SendManyEvents(new ServiceEvent[]
			{
				new DatabaseChangeServiceEvent("Settings"),
				new DatabaseChangeServiceEvent("ThreatEssentials")
			}, false);
			// ThreatEssentials is also raised locally, in addition to being sent to the service.
			SendEventLocal(new DatabaseChangeServiceEvent("ThreatEssentials"));

			WpfHelpers.ShowSavedMsgBox(null);
			// Reloading refreshes the saved flags that drive the RDP warning.
			LoadShowSettings();
		}

		ushort ClampRDPPort(string text)
		{
			ushort result;
			// "3390" gives 3390, while "0", "abc" or "70000" (ushort overflow) give 3389.
			if (ushort.TryParse(text, out result) && result >= 1)
				return (ushort)result;

			return 3389;
		}

		private void textRDPPort_TextChanged(object sender, TextChangedEventArgs e)
		{
			ushort result;
			// Invalid text is replaced at once, so clearing the box shows "3389". That assignment
			// raises TextChanged again, but the new value is valid, so it stops there.
			if (!ushort.TryParse(textRDPPort.Text, out result) || result == 0)
				textRDPPort.Text = (3389).ToString();
		}

		private void chkBoxRDP_Checked(object sender, RoutedEventArgs e)
		{
			textRDPPort.IsEnabled = true;
		}

		private void chkBoxRDP_Unchecked(object sender, RoutedEventArgs e)
		{
			textRDPPort.IsEnabled = false;
		}
	}
}
