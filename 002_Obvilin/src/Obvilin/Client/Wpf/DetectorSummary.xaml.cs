/*
 * Provides a settings panel with two parts: editing the detector reporting token, and viewing live
 * logs for each detector. The token is read from Settings when the universe is set and again
 * whenever a reporting-token service event arrives. The saved value and the pending edit are kept
 * apart so Save and Cancel are enabled only when they differ. On first load, the panel subscribes
 * to each non-system detector's log and to a general log, and it shows the selected entry's log.
 * ShuttingDown removes those subscriptions.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Obvilin.Client.Wpf
{
	/// <summary>
	/// Interaction logic for DetectorSummary.xaml
	/// </summary>
	public partial class DetectorSummary : SettingsControlWithUniverse
	{
		/// <summary>
		/// The last saved token, where null means reporting is off; _editedToken is the value Save
		/// would write.
		/// </summary>
		string _currentReportingToken = null;
		string _editedToken = null;

		/// <summary>
		/// Keyed by detector name, with the empty string holding the general log, so that
		/// UpdateDisplayedLogs can look up each entry's ProviderKey.
		/// </summary>
		readonly Dictionary<string, ReadOnlyCollection<LogItemWithImportance>> _providerLogsByProviders = new Dictionary<string, ReadOnlyCollection<LogItemWithImportance>>();

		public DetectorSummary()
		{
			InitializeComponent();
		}

		private Universe _universe;

		internal override void SetUniverse(Universe universe)
		{
			base.SetUniverse(universe);

			_universe = universe;

			// When this event arrives, LoadReportingToken resets both fields, so any unsaved edit
			// in the box is discarded.
			_universe.ServiceEventsSubscriber.SubscribeToEvent(this.HandleServiceEventReportingToken, ServiceEventTypes.DatabaseChangeDetectorReportingToken, "Settings");

			LoadReportingToken();
		}

		private void HandleServiceEventReportingToken(ServiceEvent[] obj)
		{
			this.LoadReportingToken();
		}

		void LoadReportingToken()
		{
			var settings = new Obvilin.Client.Core.Settings(_universe.RepositoryFactory);
			var token = settings.DetectorReportingToken;

			_currentReportingToken = token;
			_editedToken = token;
			ReactToNewReportingToken();
		}

		void ReactToNewReportingToken()
		{
			// A null token shows as an unchecked box with blank text.
			if (_currentReportingToken == null)
			{
				checkEnableReportingToken.IsChecked = false;
				textReportingToken.Text = string.Empty;
			}
			else
			{
				checkEnableReportingToken.IsChecked = true;
				textReportingToken.Text = _currentReportingToken;
			}

			// Called directly so that the enabled states and buttons are recomputed even when
			// neither the check nor the text handler fires.
			EnableDisableReportingToken();
		}

		void EnableDisableReportingToken()
		{
			var enable = checkEnableReportingToken.IsChecked.GetValueOrDefault();

			buttonRandomizeToken.IsEnabled = enable;
			textReportingToken.IsEnabled = enable;

			// An unchecked box or whitespace-only text yields null; otherwise the text is trimmed,
			// so "  ab " becomes "ab".
			string newEditedToken = (enable && !string.IsNullOrWhiteSpace(textReportingToken.Text)) ? textReportingToken.Text.Trim() : null;

			_editedToken = newEditedToken;

			// Cancel/save
			bool saveAllowed = newEditedToken != _currentReportingToken;
			// Checking the box with empty text gives null against a null saved token, so both
			// buttons stay disabled.
			btnCancel.IsEnabled = saveAllowed;
			btnSave.IsEnabled = saveAllowed;
		}

		private List<DetectorViewModel> _detectorViewModels = null;

		private void UserControl_Loaded(object sender, RoutedEventArgs e)
		{
			// Only do this once per instantiation
			if (_detectorViewModels != null)
				return;
			// Set before the App check, so later Loaded events never retry even if that check
			// returned early.
			_detectorViewModels = new List<DetectorViewModel>();

			var allDetectorMetadata = Obvilin.ClientCommon.Core.AllKnownDetectors.GetAllMetadataInDetectorOrder();

			var app = Application.Current as App;
			if (app == null)
				return;

			// System-provided detectors get neither a list entry nor a log subscription.
			foreach (var detectorMetadata in allDetectorMetadata.Where(d => !d.IsSystemProvided))
			{
				var providerKey = detectorMetadata.DetectorName;

				var log = app.GetProviderLogs(providerKey);
				log.CollectionChanged += ProviderLogOnCollectionChanged;

				_providerLogsByProviders[providerKey] = log.ReadOnlyObservableCollection;

				_detectorViewModels.Add(new DetectorViewModel(detectorMetadata, log));
			}

			{
				// General logs (i.e. not provider-specific)
				var providerKey = string.Empty;

				var log = app.GetProviderLogs(providerKey);
				log.CollectionChanged += ProviderLogOnCollectionChanged;

				_providerLogsByProviders[providerKey] = log.ReadOnlyObservableCollection;

				// This entry's ProviderKey is the empty string, which matches the key stored just
				// above.
				_detectorViewModels.Add(new DetectorViewModel(log));
			}

			listDetectors.ItemsSource = _detectorViewModels;
		}

		public override void ShuttingDown()
		{
			// Null means UserControl_Loaded never ran, so nothing was subscribed.
			if (_detectorViewModels == null)
				return;

			foreach (var item in _detectorViewModels)
			{
				item.ProviderLog.CollectionChanged -= ProviderLogOnCollectionChanged;
			}
		}


		private void ProviderLogOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs notifyCollectionChangedEventArgs)
		{
			// A change in any log refreshes the list, not only a change in the selected one.
			this.UpdateDisplayedLogs();
		}

		void UpdateDisplayedLogs()
		{
			var selectedDetector = listDetectors.SelectedItem as DetectorViewModel;

			// A null ItemsSource clears the log list when nothing is selected.
			if (selectedDetector == null)
				listLogs.ItemsSource = null;
			else
				listLogs.ItemsSource = _providerLogsByProviders[selectedDetector.ProviderKey];
		}

		private void listDetectors_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			this.UpdateDisplayedLogs();
		}

		private void checkEnableReportingToken_Checked(object sender, RoutedEventArgs e)
		{
			EnableDisableReportingToken();
		}

		private void checkEnableReportingToken_Unchecked(object sender, RoutedEventArgs e)
		{
			EnableDisableReportingToken();
		}

		private void btnCancel_Click(object sender, RoutedEventArgs e)
		{
			// Restores the box from the saved token, which also resets _editedToken and disables
			// both buttons.
			ReactToNewReportingToken();
		}

		private void btnSave_Click(object sender, RoutedEventArgs e)
		{
			// Save this to the database
			var editedToken = _editedToken;

			var settings = new Obvilin.Client.Core.Settings(_universe.RepositoryFactory);
			// A null edited token clears the stored token.
			settings.DetectorReportingToken = editedToken;

			// Notify service of change
			var e2 = new DatabaseChangeServiceEvent(ServiceEventTypes.DatabaseChangeDetectorReportingToken);
			_universe.ServiceEventsPublisher.SendEvent(e2, false);
			UILocalServiceEventCenter.BroadcastLocalServiceEvent(e2, null);

			// The saved value is updated before refreshing, so the buttons disable because edit
			// and saved value now match.
			_currentReportingToken = editedToken;
			ReactToNewReportingToken();
		}

		private void textReportingToken_TextChanged(object sender, TextChangedEventArgs e)
		{
			this.EnableDisableReportingToken();
		}

		private void buttonRandomizeToken_Click(object sender, RoutedEventArgs e)
		{
			// Produces 32 lowercase hex characters, a GUID with its hyphens removed.
			textReportingToken.Text = Guid.NewGuid()
				.ToString()
				.ToLowerInvariant()
				.Replace("-", string.Empty);
			this.EnableDisableReportingToken();
		}
	}

	/// <summary>
	/// One row of the detector list, which wraps either a detector's metadata and log or the
	/// general log.
	/// </summary>
	public class DetectorViewModel
	{
		private Obvilin.ClientCommon.Core.AllKnownDetectors.DetectorMetadata _metadata;
		private readonly App.IObservableCollection<LogItemWithImportance> _providerLog;
		private string _providerKey;
		private string _name;

		public DetectorViewModel(
			Obvilin.ClientCommon.Core.AllKnownDetectors.DetectorMetadata metadata,
			App.IObservableCollection<LogItemWithImportance> providerLog)
		{
			_metadata = metadata;
			_providerLog = providerLog;
			_name = _metadata.FriendlyName;
			_providerKey = _metadata.DetectorName;
		}

		/// <summary>
		/// Builds the general entry: ProviderKey is the empty string and Name falls back to
		/// "General".
		/// </summary>
		public DetectorViewModel(App.IObservableCollection<LogItemWithImportance> providerLog)
		{
			_providerLog = providerLog;
			_name = null;
			_providerKey = string.Empty;
		}

		internal App.IObservableCollection<LogItemWithImportance> ProviderLog
		{
			get { return _providerLog; }
		}

		public override string ToString()
		{
			return this.Name;
		}

		public string Name
		{
			// ToString returns this, so the list shows the friendly name or "General".
			get { return _name ?? "General"; }
		}

		public string ProviderKey
		{
			get { return _providerKey; }
		}
	}

	/// <summary>
	/// An immutable log line together with its importance flag.
	/// </summary>
	public class LogItemWithImportance
	{
		readonly string _log;
		readonly bool _important;

		public LogItemWithImportance(string log, bool important)
		{
			_log = log;
			_important = important;
		}


		public bool Important
		{
			get { return _important; }
		}

		public string Log
		{
			get { return _log; }
		}
	}
}
