/*
 * Code-behind for a WPF panel that lists, adds, renames, deletes, copies and pastes local
 * blacklist entries of IP addresses and ranges. SetContract connects the panel to a data model and
 * its mutation object, and LoadBlacklist rebuilds the sorted list and the _exactRanges set from
 * that model. ReparseIP uses that set to keep the Add button and the preview label in step with
 * the input box. Every edit goes through the mutation object and is followed by a reload. Paste
 * parses the clipboard on a background task and hands the confirmed import back to the dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Reactive.Linq;
using Obvilin.Client.Wpf;
using Obvilin.ClientCommon.Core;
using Obvilin.ClientCommon.WPF.RadarModels;
using Obvilin.ProviderInterface;
using Color = System.Windows.Media.Color;

namespace Obvilin.ClientCommon.WPF
{
	public partial class LocalBlacklist
	{
		/// <summary>
		/// Looks up localized UI text from the named resource base in this assembly; some
		/// LocalizedString calls also pass a fallback text.
		/// </summary>
		private UIStringsHelper _uiStrings = new UIStringsHelper("Obvilin.ClientCommon.Resources.WPF.Local_blacklist.LocalBlacklist", Assembly.GetExecutingAssembly());
		/// <summary>
		/// Supplies the collaborators the panel needs; SetContract reads the data model from
		/// EditorPanelModel, and LoadBlacklist and StartRename use SettingsControl for the status
		/// line and the dialog owner.
		/// </summary>
		internal interface IContract
		{
			ILocalBlacklistEditorPanelModel EditorPanelModel { get; }
			ISettingsControl SettingsControl { get; }
			IIPLinkHandler IPLinkHandler { get; }
		}

		/// <summary>
		/// Created on the first load, then cleared and refilled in place on later loads, and bound
		/// as the list box's ItemsSource.
		/// </summary>
		public ObservableCollection<LocalBlacklistItemViewModel> Blacklist;
		/// <summary>
		/// Captured from the XAML label at construction so ReparseIP can restore it after marking a
		/// duplicate in _invalidColor.
		/// </summary>
		private readonly System.Windows.Media.Brush _validColor;
		private readonly System.Windows.Media.Brush _invalidColor;
		/// <summary>
		/// Holds the range most recently parsed from the input box, or null when parsing failed;
		/// btnAddIP_Click does nothing while it is null.
		/// </summary>
		private IPRange _parsedAddRange;
		private IContract _contract;
		private ILocalBlacklistDataModel _dataModel;
		private ILocalBlacklistDataMutation _mutationModel;
		/// <summary>
		/// Holds the ToString form of every listed range, so duplicate detection in ReparseIP
		/// matches ranges by their text.
		/// </summary>
		private readonly HashSet<string> _exactRanges = new HashSet<string>();

		public LocalBlacklist()
		{
			this.InitializeComponent();
			// Must follow InitializeComponent, because the label is created there.
			this._validColor = this.labelResolvedIPRange.Foreground;
			this._invalidColor = System.Windows.Media.Brushes.Maroon;
		}


		/// <summary>
		/// Must run before any handler that reads _dataModel or _contract. Each change the data
		/// model reports reloads the list, and one load runs right away.
		/// </summary>
		internal void SetContract(IContract contract)
		{
			this._contract = contract;
			this._dataModel = this._contract.EditorPanelModel.DataModel;
			this._mutationModel = this._dataModel.Mutation;
			// ObserveOnDispatcher moves change notifications onto the UI thread before
			// LoadBlacklist touches controls.
			this._dataModel.ChangesObservable.ObserveOnDispatcher().Subscribe(_ =>
				{
					this.LoadBlacklist();
				});
			LocalBlacklistItemViewModel.SetIPLinkHandler(this._contract.IPLinkHandler);
			this.LoadBlacklist();
		}

		private void LoadBlacklist()
		{
			// This runs before _exactRanges is refilled below, so the input is checked against the
			// set from the previous load.
			ReparseIP();
			if (this.Blacklist == null)
			{
				this.Blacklist = new ObservableCollection<LocalBlacklistItemViewModel>();
			}
			this.Blacklist.Clear();
			this._exactRanges.Clear();
			var entries = this._dataModel.AllEntries;
			// Entries with no ID are skipped. A range covering a single address is typed IP,
			// otherwise Range, and entries are ordered by first address through IPAddressComparer.
			LocalBlacklistItemViewModel[] vms = entries
				.Where(m => m.ID.HasValue)
				.Select(t => new LocalBlacklistItemViewModel(t.ID.Value, t.IPRange, t.IPRange.CoversSingleAddress ? LocalBlacklistItemViewModel.DBType.IP : LocalBlacklistItemViewModel.DBType.Range, t.Description))
				.OrderBy(m => m.Range.FirstAddress, IPAddressComparer.Instance)
				.ToArray();
			foreach (var vm in vms)
			{
				this._exactRanges.Add(vm.Range.ToString());
			}
			foreach (var vm in vms)
			{
				this.Blacklist.Add(vm);
			}
			
			this.lbBlacklist.ItemsSource = this.Blacklist;

			// With zero entries the status is hidden. Otherwise the count fills the template; for
			// example 3 entries pick the words "Ranges" and "Are", and 1 picks "Range" and "Is".
			int count = vms.Length;
			if (count == 0)
			{
				this._contract.SettingsControl.HideStatus();
			}
			else
			{
				this._contract.SettingsControl.UpdateStatus(count.ToString(), String.Format(this._uiStrings.LocalizedString("Local_blacklist.Status_1_X", "{0} IP/Range"), (count > 0 ? count.ToString() : this._uiStrings.LocalizedString("Local_blacklist.No")), (count == 1 ? this._uiStrings.LocalizedString("Local_blacklist.Range") : this._uiStrings.LocalizedString("Local_blacklist.Ranges")), (count == 1 ? this._uiStrings.LocalizedString("Local_blacklist.Is") : this._uiStrings.LocalizedString("Local_blacklist.Are"))), new SolidColorBrush(Color.FromArgb(255, 225, 234, 244)), new SolidColorBrush(Color.FromArgb(220, 99, 133, 166)));
			}
		}

		/// <summary>
		/// The button is enabled only after a successful, non-duplicate parse. Clearing the input
		/// box raises TextChanged, which reparses the now-empty text.
		/// </summary>
		private void btnAddIP_Click(object sender, RoutedEventArgs e)
		{
			if (this._parsedAddRange == null)
			{
				return;
			}
			if (this._mutationModel == null)
			{
				return;
			}
			this._mutationModel.AddEntry(this._parsedAddRange, this.textDescription.Text);
			this.txtBoxIPInput.Clear();
			this.textDescription.Clear();
			this.txtBoxIPInput.Focus();
			this.LoadBlacklist();
		}
		
		private void btnDeleteIP_Click(object sender, RoutedEventArgs e)
		{
			this.DeleteSelectedItem();
		}

		/// <summary>
		/// Asks for confirmation, listing up to 25 selected IPs with descriptions in parentheses;
		/// 30 selected shows 25 lines plus a note for the other 5. On Yes it deletes by (ID, Range)
		/// and reloads.
		/// </summary>
		private void DeleteSelectedItem()
		{
			LocalBlacklistItemViewModel[] selectedItems = this.lbBlacklist.SelectedItems.OfType<LocalBlacklistItemViewModel>().ToArray();
			if (!selectedItems.Any())
			{
				return;
			}
			if (this._mutationModel == null)
			{
				return;
			}

			int remainingSummarizedItemCount = selectedItems.Length;
			var confirm = MessageBox.Show(this._uiStrings.LocalizedString("Local_blacklist.Are_you_sure_you_want_to_remove_the_following_IP_address" + (selectedItems.Length > 1 ? "es" : string.Empty)) + Environment.NewLine + string.Join(Environment.NewLine, selectedItems.Take(25).Select(m => m.IP + (string.IsNullOrWhiteSpace(m.Description) ? string.Empty : (" (" + m.Description + ")")))) + (remainingSummarizedItemCount > 25 ? (this._uiStrings.LocalizedString("Local_blacklist.and") + (remainingSummarizedItemCount - 25) + this._uiStrings.LocalizedString("Local_blacklist._more") + ")") : string.Empty), this._uiStrings.LocalizedString("Local_blacklist.Delete?"), MessageBoxButton.YesNo, MessageBoxImage.Warning);
			if (confirm != MessageBoxResult.Yes)
			{
				return;
			}

			foreach (var selectedItem in selectedItems)
			{
				this._exactRanges.Remove(selectedItem.Range.ToString());
			}
			// The reload rebuilds _exactRanges from the model, so the removals above only matter
			// until then.
			this._mutationModel.DeleteEntries(selectedItems.Select(x => Tuple.Create(x.ID, x.Range)).ToArray());

			this.LoadBlacklist();
		}

		private void txtBoxIPInput_TextChanged(object sender, TextChangedEventArgs e)
		{
			this.ReparseIP();
		}

		/// <summary>
		/// Trims the input; the three successful parse kinds are handled alike, and any other
		/// result value throws.
		/// </summary>
		private void ReparseIP()
		{
			IPRange range;
			string text = this.txtBoxIPInput.Text.Trim();
			var result = IPRange.TryParse(text, out range);
			bool exactRangeChecked = false;
			// Reset on every call so the maroon colour from an earlier duplicate does not stay.
			this.labelResolvedIPRange.Foreground = this._validColor;

			switch (result)
			{
				case IPRangeParseAttempt.Failed:
					this.labelResolvedIPRange.Content = this._uiStrings.LocalizedString("Local_blacklist.None");
					this._parsedAddRange = null;
					this.btnAdd.IsEnabled = false;
					break;
				case IPRangeParseAttempt.IPAddress:
				case IPRangeParseAttempt.IPAddressCIDR:
				case IPRangeParseAttempt.IPAddressRange:
					this.labelResolvedIPRange.Content = range.ToString();
					this._parsedAddRange = range;
					this.btnAdd.IsEnabled = true;
					exactRangeChecked = true;
					break;
				default:
					throw new ArgumentOutOfRangeException();
			}

			// exactRangeChecked ensures range is read only after a successful parse.
			if (exactRangeChecked && this._exactRanges.Contains(range.ToString()))
			{
				this.labelResolvedIPRange.Content = range.ToString() + this._uiStrings.LocalizedString("Local_blacklist._already_exists");
				this.btnAdd.IsEnabled = false;
				this.labelResolvedIPRange.Foreground = this._invalidColor;
			}
		}

		/// <summary>
		/// Delete and Copy need at least one selected item; Rename is enabled only when exactly one
		/// item is selected.
		/// </summary>
		private void lbBlacklist_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			int selectedItemCount = this.lbBlacklist.SelectedItems.OfType<LocalBlacklistItemViewModel>().Count();
			bool enableSelectionControls = selectedItemCount > 0;
			bool enableSelectionControlsForSingle = selectedItemCount > 1;
			this.btnDelete.IsEnabled = enableSelectionControls;
			this.btnRename.IsEnabled = enableSelectionControls && !enableSelectionControlsForSingle;
			this.btnCopy.IsEnabled = enableSelectionControls;
		}

		private void lbBlacklist_KeyUp(object sender, KeyEventArgs e)
		{
			// Delete or Backspace deletes only while btnDelete is enabled, which means something
			// is selected.
			if (e.Key == Key.Delete || e.Key == Key.Back)
			{
				if (this.btnDelete.IsEnabled)
				{
					this.DeleteSelectedItem();
				}
			}
			else if (this.IsCopyKeyPress(e))
			{
				this.CopySelectedItems();
			}
			else if (this.IsPasteKeyPress(e))
			{
				this.PasteNewItems();
			}
		}

		private void CopySelectedItems()
		{
			LocalBlacklistItemViewModel[] selectedItems = this.lbBlacklist.SelectedItems.OfType<LocalBlacklistItemViewModel>().ToArray();
			if (!selectedItems.Any())
			{
				return;
			}

			StringBuilder builder = new StringBuilder();
			foreach (LocalBlacklistItemViewModel selectedItem in selectedItems.OrderBy(e => e.IP))
			{
				builder.AppendLine(selectedItem.ToString());
			}

			Clipboard.Clear();
			Clipboard.SetText(builder.ToString());
		}

		private bool IsCopyKeyPress(KeyEventArgs e)
		{
			// The modifiers must be exactly Control, so Ctrl+Shift+C is not treated as copy.
			if (e.KeyboardDevice.Modifiers == ModifierKeys.Control)
			{
				if (e.Key == Key.C)
				{
					return true;
				}
				if (e.Key == Key.Insert)
				{
					return true;
				}
			}
			return false;
		}

		private bool IsPasteKeyPress(KeyEventArgs e)
		{
			if (e.KeyboardDevice.Modifiers == ModifierKeys.Control)
			{
				if (e.Key == Key.V)
				{
					return true;
				}
			}
			else if (e.KeyboardDevice.Modifiers == ModifierKeys.Shift)
			{
				if (e.Key == Key.Insert)
				{
					return true;
				}
			}
			return false;
		}

		private void lbBlacklist_MouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			// Walks up from the clicked element until it reaches the list box. TextElement is not
			// a Visual, so its logical Parent is used. A double-click outside any ListBoxItem
			// renames nothing, and a hit renames the selected item.
			DependencyObject here = (DependencyObject)e.OriginalSource;
			while (here != null && here != this.lbBlacklist)
			{
				if (here is ListBoxItem)
				{
					LocalBlacklistItemViewModel item = this.lbBlacklist.SelectedItem as LocalBlacklistItemViewModel;
					this.StartRename(item);
					return;
				}
				if (here is TextElement)
				{
					here = ((TextElement)here).Parent;
				}
				else
				{
					here = VisualTreeHelper.GetParent(here);
				}
			}
		}

		/// <summary>
		/// Opens a modal editor whose validator accepts any text. Its callback renames the entry by
		/// ID and range, then reloads.
		/// </summary>
		private void StartRename(LocalBlacklistItemViewModel model)
		{
			if (model == null)
			{
				return;
			}
			if (this._mutationModel == null)
			{
				return;
			}

			var win = new EditDescriptionWindow();
			win.SetParameters(
				model.IP,
				model.Description,
				_ => true,
				new_text =>
				{
					this._mutationModel.RenameEntry(model.ID, model.Range, new_text);
					this.LoadBlacklist();
				});
			win.Owner = this._contract.SettingsControl.Window;
			win.WindowStartupLocation = WindowStartupLocation.CenterOwner;
			win.ShowDialog();
		}

		private void btnRenameIP_Click(object sender, RoutedEventArgs e)
		{
			LocalBlacklistItemViewModel item = this.lbBlacklist.SelectedItem as LocalBlacklistItemViewModel;
			this.StartRename(item);
		}


		private void btnCopyIP_Click(object sender, RoutedEventArgs e)
		{
			this.CopySelectedItems();
		}

		private void btnPasteIP_Click(object sender, RoutedEventArgs e)
		{
			this.PasteNewItems();
		}

		/// <summary>
		/// IPv4Range is set only when IPRange.TryParse succeeds. WasValidAddressRange is also true
		/// for text that IPInterning reads as one address or as a start-end pair.
		/// </summary>
		private struct TryParseAlsoAllowingIPv6Result
		{
			private readonly IPRange _ipv4Range;
			private readonly string _txt;
			private readonly bool _wasValidAddressRange;

			public TryParseAlsoAllowingIPv6Result(IPRange ipv4Range, string txt, bool wasValidAddressRange)
			{
				this._ipv4Range = ipv4Range;
				this._txt = txt;
				this._wasValidAddressRange = wasValidAddressRange;
			}

			public IPRange IPv4Range { get { return this._ipv4Range; } }
			public string Text { get { return this._txt; } }
			public bool WasValidAddressRange { get { return this._wasValidAddressRange; } }
		}

		/// <summary>
		/// Tries IPRange first, then IPInterning on the whole text, then IPInterning on both sides
		/// of the first hyphen. Only the first attempt yields a range that can be imported.
		/// </summary>
		private TryParseAlsoAllowingIPv6Result TryParseButDoNotSignalFailureForIPv6(string text)
		{
			IPRange result = IPRange.TryParse(text);
			if (result != null)
			{
				return new TryParseAlsoAllowingIPv6Result(result, text, true);
			}
			if (IPInterning.TryParse(text) != null)
			{
				return new TryParseAlsoAllowingIPv6Result(null, text, true);
			}
			// A limit of 2 splits at the first hyphen only; both parts are trimmed before parsing.
			string[] ipSet = text.Split(new[] { '-' }, 2);
			if (ipSet.Length == 2)
			{
				var start = IPInterning.TryParse(ipSet[0].Trim());
				var end = IPInterning.TryParse(ipSet[1].Trim());
				if (start != null && end != null)
				{
					return new TryParseAlsoAllowingIPv6Result(null, text, true);
				}
			}
			return new TryParseAlsoAllowingIPv6Result(null, text, false);
		}

		private void PasteNewItems()
		{
			// Read here on the UI thread, since the WPF clipboard needs an STA thread. An empty
			// result is retried with the plain-text format.
			string clipboardContents = Clipboard.GetText();
			if (clipboardContents == string.Empty)
			{
				clipboardContents = Clipboard.GetText(TextDataFormat.Text);
			}
			// The button stays disabled until one of the dispatcher callbacks below restores its
			// caption and enables it again.
			this.btnPaste.Content = this._uiStrings.LocalizedString("Local_blacklist.Parsing_");
			this.btnPaste.IsEnabled = false;
			Task.Factory.StartNew(() =>
			{
				string parseError = null;
				if (string.IsNullOrWhiteSpace(clipboardContents))
				{
					parseError = this._uiStrings.LocalizedString("Local_blacklist.Clipboard_is_empty");
				}

				List<Tuple<IPRange, string>> pendingEntries = new List<Tuple<IPRange, string>>();
				List<Tuple<string, string>> userKnowsWhatTheyAreDoing = new List<Tuple<string, string>>();

				using (StringReader reader = new StringReader(clipboardContents))
				{
					int lineNumber = 0;
					char? separatorChar = null;
					char[] separators = null;
					string line;
					while ((line = reader.ReadLine()) != null)
					{
						++lineNumber;
						// Lines are trimmed, and blank lines or lines starting with '#' are
						// ignored.
						line = line.Trim();
						if (line.Length == 0 || line.StartsWith("#"))
						{
							continue; // just skip
						}

						// A line that is wholly an address or range is taken with a null
						// description.
						var result = this.TryParseButDoNotSignalFailureForIPv6(line);
						if (result.WasValidAddressRange)
						{
							if (result.IPv4Range != null)
							{
								pendingEntries.Add(new Tuple<IPRange, string>(result.IPv4Range, null));
							}
							else
							{
								userKnowsWhatTheyAreDoing.Add(new Tuple<string, string>(result.Text, null));
							}
							continue;
						}

						if (!separatorChar.HasValue)
						{
							foreach (char separator in new[] { '\t', ';', ',', ' ' })
							{
								string[] items = line.Split(new[] { separator }, 2); // 2 allows seeing trailing items
								if (items.Length > 1)
								{
									string item = items[0];
									var guessResult = this.TryParseButDoNotSignalFailureForIPv6(item);
									if (guessResult.WasValidAddressRange)
									{
										separatorChar = separator;
										separators = new [] { separator };
										break;
									}
								}
							}
						}
						// Any line that cannot be split stops the whole import with an error
						// naming its line number.
						if (!separatorChar.HasValue)
						{
							parseError = "Line " + lineNumber + " could not be parsed at all " + line;
							break;
						}

						// A limit of 2 keeps further separators inside the description.
						var pieces = line.Split(separators, 2);
						if (pieces.Length != 2)
						{
							parseError = "Line " + lineNumber + " with a description does not consist of at least two elements " + line;
							break;
						}

						var range = pieces[0];
						var description = pieces[1];
						var result2 = this.TryParseButDoNotSignalFailureForIPv6(range);
						if (!result2.WasValidAddressRange)
						{
							parseError = "Line " + lineNumber + " with a description was not parsable " + line;
							break;
						}

						if (result2.IPv4Range != null)
						{
							pendingEntries.Add(new Tuple<IPRange, string>(result2.IPv4Range, description.Trim()));
						}
						else
						{
							userKnowsWhatTheyAreDoing.Add(new Tuple<string, string>(result2.Text, null));
						}
					}
				}

				// Entries without an IPv4Range are listed in an extra summary that is appended to
				// the messages below.
				var userKnowsWhatTheyAreDoingSummary = userKnowsWhatTheyAreDoing.Any() ? SummarizeAddresses(userKnowsWhatTheyAreDoing) : string.Empty;
				if (!string.IsNullOrWhiteSpace(userKnowsWhatTheyAreDoingSummary))
				{
					userKnowsWhatTheyAreDoingSummary = "\r\n\r\n" + (userKnowsWhatTheyAreDoing.Count == 1 ? this._uiStrings.LocalizedString("Local_blacklist.One_suspicious_entry_will_be_imported") : userKnowsWhatTheyAreDoing.Count + this._uiStrings.LocalizedString("Local_blacklist._suspicious_entries_will_be_imported"))
												+ this._uiStrings.LocalizedString("Local_blacklist._The_following_entries_are_unusual_and_will_be_imported_exactly_as_they_appear___") + userKnowsWhatTheyAreDoingSummary;
				}

				// If no IPv4 range was found, an error is raised even when the other list has
				// entries.
				if (!pendingEntries.Any())
				{
					parseError = this._uiStrings.LocalizedString("Local_blacklist.No_valid_entries_are_found_") + userKnowsWhatTheyAreDoingSummary;
				}

				// The error is shown from the task thread, and the button is restored through the
				// dispatcher.
				if (parseError != null)
				{
					MessageBox.Show(this._uiStrings.LocalizedString("Local_blacklist.The_clipboard_contents_could_not_be_imported_as_IP_ranges.") + parseError);
					this.Dispatcher.BeginInvoke((Action)(() =>
					{
						this.btnPaste.Content = this._uiStrings.LocalizedString("Local_blacklist.Paste");
						this.btnPaste.IsEnabled = true;
					}));
					return;
				}

				int pendingEntryCount = pendingEntries.Count;
				var summary = SummarizeAddresses(pendingEntries);
				// The prompt lists at most 10 entries, and a note is added when the count passes
				// 10.
				var confirm = MessageBox.Show(this._uiStrings.LocalizedString("Local_blacklist.The_clipboard_can_be_imported_as_the_following_") + (pendingEntryCount == 1 ? this._uiStrings.LocalizedString("Local_blacklist.IP_range") : (pendingEntryCount + this._uiStrings.LocalizedString("Local_blacklist._IP_ranges") + (pendingEntryCount > 10 ? this._uiStrings.LocalizedString("Local_blacklist.+_see_debug_output") : string.Empty))) + this._uiStrings.LocalizedString("Local_blacklist._Do_you_want_to_import_?") + summary + userKnowsWhatTheyAreDoingSummary, this._uiStrings.LocalizedString("Local_blacklist.Import_Local_Blacklist"), MessageBoxButton.YesNo);
				if (confirm == MessageBoxResult.Yes)
				{
					// ImportEntries runs on the dispatcher because it reads the list box and
					// reloads the list; only pendingEntries are passed to it.
					this.Dispatcher.BeginInvoke((Action)(() =>
					{
						this.btnPaste.Content = this._uiStrings.LocalizedString("Local_blacklist.Paste");
						this.ImportEntries(pendingEntries);
						this.btnPaste.IsEnabled = true;
					}));
				}
				else
				{
					this.Dispatcher.BeginInvoke((Action)(() =>
					{
						this.btnPaste.Content = this._uiStrings.LocalizedString("Local_blacklist.Paste");
						this.btnPaste.IsEnabled = true;
					}));
				}
			});
		}


		/// <summary>
		/// Converts to object-keyed tuples so one formatter serves both lists.
		/// </summary>
		private static string SummarizeAddresses(List<Tuple<string, string>> pendingEntries)
		{
			return SummarizeAddresses(pendingEntries
				.Select((t) => new Tuple<object, string>(t.Item1, t.Item2))
				.ToArray());
		}

		private static string SummarizeAddresses(List<Tuple<IPRange, string>> pendingEntries)
		{
			return SummarizeAddresses(pendingEntries
				.Select((t) => new Tuple<object, string>(t.Item1.ToString(), t.Item2))
				.ToArray());
		}

		/// <summary>
		/// Builds up to 10 lines, each indented four spaces and followed by " (" and the
		/// description, and adds an ellipsis line when there are more. A null description adds
		/// nothing after the parenthesis.
		/// </summary>
		private static string SummarizeAddresses(ICollection<Tuple<object, string>> pendingEntries)
		{
			int pendingEntryCount = pendingEntries.Count;
			string text = String.Join("\r\n", pendingEntries
				.Take(10)
				.Select((t) => "    " + t.Item1.ToString() + " (" + t.Item2));
			if (pendingEntryCount > 10)
			{
				text += "\r\n    ...";
			}
			return text;
		}

		/// <summary>
		/// Skips every pasted range whose ToString matches the IP text of a listed item, adds the
		/// rest in one AddEntries call, reloads, and reports the result.
		/// </summary>
		private void ImportEntries(List<Tuple<IPRange, string>> pendingEntries)
		{
			HashSet<string> existingEntries = new HashSet<string>(
				this.lbBlacklist.Items
					.OfType<LocalBlacklistItemViewModel>()
					.Select(i => i.IP)
				);

			List<string> existingEntriesInImport = new List<string>();
			var filteredPendingEntries = new List<Tuple<IPRange, string>>(pendingEntries.Count);
			int copiedCount = 0;
			foreach (var pendingEntry in pendingEntries)
			{
				var pendingRange = pendingEntry.Item1;
				var pendingRangeAsString = pendingRange.ToString();
				var description = pendingEntry.Item2;
				if (existingEntries.Contains(pendingRangeAsString))
				{
					existingEntriesInImport.Add(pendingRangeAsString);
					continue;
				}
				filteredPendingEntries.Add(pendingEntry);
				++copiedCount;
			}

			if (filteredPendingEntries.Count > 0)
			{
				this._mutationModel.AddEntries(filteredPendingEntries.ToArray());
			}

			string existingEntriesSummary = existingEntriesInImport.Any() ? this._uiStrings.LocalizedString("Local_blacklist._See_the_following_entries_are_duplicate_and_were_not_imported_") + string.Join("\r\n", existingEntriesInImport.Select((str) => "    " + str)) : null;
			this.LoadBlacklist();
			// copiedCount equals the number added; for example, 5 pasted with 2 already listed
			// reports 3 imported and lists the 2 duplicates.
			MessageBox.Show((copiedCount == 1 ? this._uiStrings.LocalizedString("Local_blacklist.One_range_imported_successfully.") :  copiedCount + this._uiStrings.LocalizedString("Local_blacklist._ranges_imported_successfully.")) + (existingEntriesSummary != null ? "\r\n\r\n" + existingEntriesSummary : string.Empty));
		}
	}
}
