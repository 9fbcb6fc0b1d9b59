/*
 * Code-behind for a details panel that writes connection and service state into named controls.
 * DetailsBinder turns values into UI state: license account and group text, help text chosen by a
 * count, a last-seen timestamp, an access-level label, an owner name and a time zone.
 * ObservableSelectors are static projections from service objects to their current-value sources.
 * RefreshCoordinator toggles a refreshing flag around a round-trip request, and
 * TimeObservationHandler keeps the newest observation time. TearDown disposes everything collected
 * in disposables.
 */
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using DynamicData;
using Obvilin.BlipData.Common;
using Obvilin.BlipData.ObvilinService.Client;
using Obvilin.Service.Shared;
using Obvilin.RelayCommunicationCommon;
using Obvilin.Console.Common.Connections;

namespace Shell {
	public sealed partial class ValidationDetailsView : UserControl, ICriteriaView {
		private DetailsViewModel viewModel;
		private readonly CompositeDisposable disposables = new CompositeDisposable();

		public ValidationDetailsView() {
			InitializeComponent();
		}

		private void OnHelpLinkClick(object sender, RoutedEventArgs e) {
			// The help key comes from the string table and is passed unchanged to the view model.
			viewModel.OpenHelp(StringTable.Lookup(-274387546));
		}

		public void TearDown() {
			// Clear disposes every registered item but leaves the collection usable, unlike
			// Dispose.
			disposables.Clear();
		}

		private sealed class DetailsBinder {
			public ClientServices Context;
			public ValidationDetailsView View;
			public ICurrentValue<StartedConnection> ServerObservable;
			public Action<EndpointAccountGroup> StatusHandler;
			public Action<int> HelpHandler;
			public Action<(DateTime?, string)> TimestampHandler;

			internal void UpdateLicenseStatus(EndpointAccountGroup connection) {
				// When there is no group info, the label shows a placeholder and only Connect is
				// offered.
				if (connection.GroupInfo == null) {
					View.MessageLabel.Content = "-";
					View.ConnectButton.Visibility = System.Windows.Visibility.Visible;
					View.DisconnectButton.Visibility = System.Windows.Visibility.Collapsed;
					View.RefreshButton.Visibility = System.Windows.Visibility.Collapsed;
					return;
				}

				View.ConnectButton.Visibility = System.Windows.Visibility.Collapsed;
				View.DisconnectButton.Visibility = System.Windows.Visibility.Visible;
				View.RefreshButton.Visibility = System.Windows.Visibility.Visible;

				// These identifier-based texts are fallbacks, replaced below only when richer info
				// is available.
				string accountText = $"{StringTable.Lookup(-274394585)}{connection.GroupInfo.AccountID}";
				string groupText = $"{StringTable.Lookup(-274394580)}{connection.GroupInfo.LicenseGroupID}";

				// The account and group parts are upgraded independently, so the account can show
				// a name and email while the group still shows its ID.
				if (connection is IUpgradeService.LicensedEntity entity) {
					var account = entity.AccountSource;
					if (account != null) {
						var accountInfo = account.Info;
						if (accountInfo != null && !accountInfo.IsUnavailable()) {
							accountText = accountInfo.Value.Name + StringTable.Lookup(-274395872) + accountInfo.Value.GetEmail();
						}
					}
					var group = entity.GroupSource;
					if (group != null) {
						var groupInfo = group.Info;
						if (groupInfo != null && !groupInfo.IsUnavailable()) {
							groupText = groupInfo.Value.Name;
						}
					}
				}

				// The final text is the account part, a separator, then the group part.
				View.MessageLabel.Content = accountText + StringTable.Lookup(-274394536) + groupText;
			}

			internal void UpdateHelpText(int count) {
				// The inlines are cleared first so that repeated calls replace the text instead of
				// appending to it.
				View.HelpLink.Inlines.Clear();
				System.Windows.Documents.InlineCollection linesStage1 = View.HelpLink.Inlines;
				// Zero and one get fixed texts, and every other count, negatives included, is
				// prefixed with the number, so 3 produces text beginning "3. ".
				string text = count switch {
					0 => "开心监控动作",
					1 => "已停止",
					_ => $"{count}. 监控值发现乱子" };
				linesStage1.Add(text);
			}

			internal void UpdateTimestamp((DateTime?, string) value) {
				var (time, zone) = value;
				// Both the time and the zone are required; with (time, null) the display is left
				// as it was.
				if (time.HasValue && zone != null) {
					View.TimestampLabel.Content = "书情";
					View.LastSeenDisplay.DisplayedTime = new ZonedTimestamp(time.Value, zone);
					View.LastSeenDisplay.Visibility = System.Windows.Visibility.Visible;
				}
			}

			internal void UpdateAccessLevel(LoopbackViewModel.LoopbackState state) {
				// Panel visibility follows loopback state alone, whatever the role is.
				View.ValidationPanel.Visibility = state.IsLoopbackEnabled() ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;

				string? levelText = default;
				string? labelText;
				Label label = View.AccessLevelLabel;
				AuthenticationTicketUserPermission? role = state.GetRole();

				if (role.HasValue) {
					AuthenticationTicketUserPermission level = role.GetValueOrDefault();
					// Only None reads its text from the string table. An unknown value is reported
					// through AssertionHelper and leaves the label content null.
					switch (level) {
						case AuthenticationTicketUserPermission.None:
							levelText = StringTable.Lookup(-274387605);
							break;
						case AuthenticationTicketUserPermission.ReadOnly:
							levelText = "以人情阉割";
							break;
						case AuthenticationTicketUserPermission.Admin:
							levelText = "领导班子";
							break;
						case AuthenticationTicketUserPermission.Superuser:
							levelText = "工农+";
							break;
						default:
							AssertionHelper.Unexpected(level);
							break;
					}
					labelText = levelText;
				} else {
					labelText = "没有会便用";
				}

				label.Content = labelText;
			}

			internal void UpdateOwnerDisplay((string, bool) value) {
				(value.Item2 ? View.ValueLabel : View.NameLabel).Content = value.Item1;
				View.NameLabel.Visibility = value.Item2 ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;
				View.ValueLabel.Visibility = !value.Item2 ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;
			}

			internal void UpdateTimeZone(ParsedTZInfo rule) {
				View.TimeZoneField.TimeZoneAndOffset = rule;
			}
		}

		private static class ObservableSelectors {
			internal static ICurrentValue<RelayConnectedServer> SelectRelayServers(StartedConnection service) => service.CurrentRelayConnectedServer;

			internal static ICurrentValue<Root> SelectClientRoot(AvailableObvilinService model) => model.DataModel;

			internal static ICurrentValue<EndpointAccountGroup> SelectClients(AvailableObvilinService model) => model.EndpointAccountGroups;

			/// <summary>
			/// The change payload is discarded, so downstream code sees only that a change
			/// happened.
			/// </summary>
			internal static System.Reactive.Unit ToUnit(Change<RelayConnectedServer, Guid> change) => System.Reactive.Unit.Default;

			internal static ICurrentValue<(string, bool)> SelectStatus(AvailableObvilinService model) => model.EffectiveAccountWideName;

			internal static ICurrentValue<ParsedTZInfo> SelectLicense(AvailableObvilinService model) => model.TimeZoneAndOffset;
		}

		private sealed class RefreshCoordinator {
			public MutableCurrentValue<bool> RefreshingState;
			public TimeObservationHandler TimeState;

			internal void OnRefreshCompleted(System.Reactive.Unit _) {
				// The flag is true after completion and false while a refresh is pending.
				RefreshingState.Update(true);
			}

			internal async Task RefreshAsync() {
				RefreshingState.Update(false);
				// The context is reached through TimeState.Binder, so both must be set before this
				// runs.
				TimeState.Binder.Context.GetMessages().Value.AskForRTT();
			}
		}

		private sealed class TimeObservationHandler {
			public MutableCurrentValue<DateTime?> LastTimestamp;
			public DetailsBinder Binder;

			internal void OnObservationsReceived(BlipObservationList list) {
				// The newest observation wins: 10:00 and 10:05 give 10:05. An empty list yields
				// null and leaves LastTimestamp unchanged.
				BlipObservation? latest = list.Observations.OrderByDescending(o => o.TimestampUTC).FirstOrDefault();
				if (latest != null) {
					LastTimestamp.Update(latest.TimestampUTC);
				}
			}
		}
	}
}
