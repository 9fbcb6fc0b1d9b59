/*
 * Shows the active relay selector and relay server endpoints, their certificates and the last
 * measured round-trip time, all fed by service events. SetUniverse must be called first: it
 * subscribes both handlers, shows the checking placeholder, asks for the active relay status and
 * starts an RTT measurement. Each handler posts its UI update through Dispatcher.BeginInvoke
 * rather than touching controls directly. Both subscriptions live in one CompositeDisposable that
 * is disposed when the window closes.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Reactive.Disposables;
using System.Security.Cryptography.X509Certificates;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using Obvilin.Client;
using Obvilin.ClientCommon;

namespace Obvilin.Client.Wpf.UserControls
{
	/// <summary>
	/// Interaction logic for RelayConnectionInfoWindow.xaml
	/// </summary>
	public partial class RelayConnectionInfoWindow : Window
	{
		public RelayConnectionInfoWindow()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Gathers the event subscriptions so OnClosing can release them together.
		/// </summary>
		private readonly CompositeDisposable _compositeDisposable = new CompositeDisposable();
		private Universe _universe;

		private bool _isCheckingRTT = false;
		/// <summary>
		/// Null until the first RTT result arrives, and UpdateRTT shows the checking placeholder
		/// while it stays null.
		/// </summary>
		private RemoteStatusRTTResultsServiceEvent _knownRTT = null;
		private X509Certificate2 _selectorCertificate = null;
		private X509Certificate2 _serverCertificate = null;

		protected override void OnClosing(CancelEventArgs e)
		{
			// Disposing before closing stops both handlers from posting further updates to this
			// window.
			_compositeDisposable.Dispose();
			base.OnClosing(e);
		}

		internal void SetUniverse(Universe universe)
		{
			_universe = universe;
			_compositeDisposable.Add(
				_universe.ServiceEventsSubscriber.SubscribeToEvent(
					this.HandleRemoteStatusActive,
					null));
			_compositeDisposable.Add(
				_universe.ServiceEventsSubscriber.SubscribeToEvent(
					this.HandleRemoteStatusRTTResult,
					null));
			// No result exists yet at this point, so the label starts on the checking placeholder.
			UpdateRTT();
			_universe.ServiceEventsPublisher.SendEvent(new RemoteStatusCheckRelayActiveServiceEvent(), false);
			FireOffRTT();
		}

		private void HandleRemoteStatusRTTResult(ServiceEvent[] obj)
		{
			// Only the first RTT result in a batch is used, and batches without one are ignored.
			var evt = obj.OfType<RemoteStatusRTTResultsServiceEvent>().FirstOrDefault();
			if (evt == null) return;
			Dispatcher.BeginInvoke((Action)delegate
				{
					_knownRTT = evt;
					UpdateRTT();
				});
		}

		private void UpdateRTT()
		{
			if (_knownRTT == null)
			{
				this.labelRTT.Content = "RemoteStatus.RTT.CheckingRTT";
				return;
			}
			// For example, a 42 ms round trip shows "42 ms @ " followed by the completion time in
			// year-month-day hour:minute:second form.
			this.labelRTT.Content = _knownRTT.RoundTripTimeDuration().TotalMilliseconds + " ms @ " + _knownRTT.CompletedTimestamp().ToString("yyyy-MM-dd HH:mm:ss");
			this._isCheckingRTT = false;
			// A received result ends the measurement, so Measure is usable again.
			this.buttonMeasure.IsEnabled = true;
		}

		private void HandleRemoteStatusActive(ServiceEvent[] obj)
		{
			var evt = obj.OfType<RemoteStatusRelayActiveResponseServiceEvent>().FirstOrDefault();
			if (evt == null) return;
			Dispatcher.BeginInvoke((Action) delegate
				{
					var states = evt.ServerInfo();
					// With no server info both labels show the None key and both view buttons are
					// disabled, so the certificate handlers never get a null certificate from this
					// path.
					if (states == null)
					{
						this.labelRelaySelector.Content = "Label.None";
						_selectorCertificate = null;
						this.buttonViewSelectorCertificate.IsEnabled = false;

						this.labelRelayServer.Content = "Label.None";
						_serverCertificate = null;
						this.buttonViewServerCertificate.IsEnabled = false;
						return;
					}
					this.labelRelaySelector.Content = states.RelaySelectorServerEndpoint();
					_selectorCertificate = states.SelectorCertificate();
					this.buttonViewSelectorCertificate.IsEnabled = _selectorCertificate != null;
					// The cast to object lets ?? fall back to the unknown-alias key when the
					// endpoint is null.
					this.labelRelayServer.Content = (object)states.RelayServerEndpoint() ?? "Label.UnknownServerAlias";
					_serverCertificate = states.RelayServerCertificate();
					this.buttonViewServerCertificate.IsEnabled = _serverCertificate != null;
				});
		}

		private void FireOffRTT()
		{
			this._isCheckingRTT = true;
			// Stays disabled until UpdateRTT handles a result, which blocks a second trigger while
			// one is pending.
			this.buttonMeasure.IsEnabled = false;
			_universe.ServiceEventsPublisher.SendEvent(new RemoteStatusTriggerRTTServiceEvent(), false);
		}

		private void ButtonMeasure_OnClick(object sender, RoutedEventArgs e)
		{
			FireOffRTT();
		}

		private void ButtonViewSelectorCertificate_OnClick(object sender, RoutedEventArgs e)
		{
			// tying our dialog to the window instance
			WindowInteropHelper helper = new WindowInteropHelper(this);
			X509Certificate2UI.DisplayCertificate(_selectorCertificate, helper.Handle);
		}

		private void ButtonViewServerCertificate_OnClick(object sender, RoutedEventArgs e)
		{
			// tying our dialog to the window instance
			WindowInteropHelper helper = new WindowInteropHelper(this);
			X509Certificate2UI.DisplayCertificate(_serverCertificate, helper.Handle);
		}

	}
}
