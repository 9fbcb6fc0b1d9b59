/*
 * Edits one access-rule condition in a WPF control. LoadRule reads a ServiceConfigRecord into a
 * kind combo, one of two text boxes and two option toggles, and GetSnapshot turns the current UI
 * state back into a new ServiceConfigRecord. The Invert bit is not kept in a field but encoded by
 * which ChoiceItem is selected, and kindsByItem maps an item back to a CombineMode plus that bit.
 * Selection and text changes run ValidateInput, which caches isInputValid for GetSnapshot and,
 * like BuildOptionsMenu, notifies the host through the changeNotifier that LoadRule supplies.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Obvilin.Common;
using Obvilin.Service.Shared;

namespace Shell
{
	public sealed partial class AccessRuleEditor : UserControl, ICriteriaNode, EditorMetadata
	{
		/// <summary>
		/// Mirror the TypeSpecific2 and TypeSpecific1 bits of the rule's Policy; the options menu
		/// toggles them and GetSnapshot writes them back.
		/// </summary>
		private bool typeSpecific2Enabled;
		private bool typeSpecific1Enabled;

		private ConditionContext attribute;

		private bool isReadOnly;
		/// <summary>
		/// Result of the last ValidateInput run; GetSnapshot relies on it for address kinds instead
		/// of parsing the text again.
		/// </summary>
		private bool isInputValid;

		private ServiceConfigRecord rule;

		private IChangeNotifier changeNotifier;

		/// <summary>
		/// Latest validation messages, starting empty, replaced on every GetSnapshot call and
		/// exposed through PendingResultSource.
		/// </summary>
		private readonly MutableCurrentValue<ImmutableList<ValidationMessage>> validationErrors = new MutableCurrentValue<ImmutableList<ValidationMessage>>(ImmutableList<ValidationMessage>.Empty, null);

		public AccessRuleEditor()
		{
			this.InitializeComponent();
			// The combo is filled with the four IP kinds in this order.
			this.kindCombo.Items.Add(AccessRuleEditor.ipAddressItem);
			this.kindCombo.Items.Add(AccessRuleEditor.notIpAddressItem);
			this.kindCombo.Items.Add(AccessRuleEditor.ipRangeItem);
			this.kindCombo.Items.Add(AccessRuleEditor.notIpRangeItem);
		}
		private static readonly ChoiceItem ipRangeItem = new ChoiceItem(StringTable.Lookup(-274391320));
		private static readonly ChoiceItem notIpRangeItem = new ChoiceItem(StringTable.Lookup(-274392825));
		private static readonly ChoiceItem ipAddressItem = new ChoiceItem(StringTable.Lookup(-274392798));
		private static readonly ChoiceItem notIpAddressItem = new ChoiceItem(StringTable.Lookup(-274392743));
		private static readonly ChoiceItem userNameItem = new ChoiceItem(StringTable.Lookup(-274392716));
		private static readonly ChoiceItem notUserNameItem = new ChoiceItem(StringTable.Lookup(-274392683));
		private static readonly ChoiceItem domainNameItem = new ChoiceItem(StringTable.Lookup(-274392642));
		private static readonly ChoiceItem notDomainNameItem = new ChoiceItem(StringTable.Lookup(-274392614));
		private static readonly ChoiceItem computerNameItem = new ChoiceItem(StringTable.Lookup(-274392578));
		private static readonly ChoiceItem notComputerNameItem = new ChoiceItem(StringTable.Lookup(-274393063));

		/// <summary>
		/// Maps a combo item to the CombineMode and invert flag that GetSnapshot writes;
		/// single-address and range items share IpAddressOrRange and differ only in how LoadRule
		/// and ValidateInput treat the text.
		/// </summary>
		private static readonly Dictionary<ChoiceItem, ValueTuple<CombineMode, bool>> kindsByItem = new Dictionary<ChoiceItem, ValueTuple<CombineMode, bool>>
		{
			{
				AccessRuleEditor.ipAddressItem,
				new ValueTuple<CombineMode, bool>(CombineMode.IpAddressOrRange, false)
			},
			{
				AccessRuleEditor.ipRangeItem,
				new ValueTuple<CombineMode, bool>(CombineMode.IpAddressOrRange, false)
			},
			{
				AccessRuleEditor.notIpAddressItem,
				new ValueTuple<CombineMode, bool>(CombineMode.IpAddressOrRange, true)
			},
			{
				AccessRuleEditor.notIpRangeItem,
				new ValueTuple<CombineMode, bool>(CombineMode.IpAddressOrRange, true)
			}
		};

		public void LoadRule(ConditionContext attribute, ServiceConfigRecord rule, IChangeNotifier changeNotifier, bool readOnly)
		{
			this.isReadOnly = readOnly;
			this.attribute = attribute;
			this.changeNotifier = changeNotifier;
			this.rule = rule;
			string value = null;
			// Only a literal RuleValue supplies text; any other Schedule value leaves value null
			// and the text box empty.
			object ruleValue = rule.Schedule;
			RuleValue literal = ruleValue as RuleValue;
			if (literal != null)
			{
				value = literal.Value;
			}
			bool isAddress = false;
			// Invert is folded into the item choice below; for example, an inverted
			// IpAddressOrRange rule whose value parses to a multi-address range selects
			// notIpRangeItem.
			bool inverted = (rule.Policy & ConditionComponentFieldOperatorFlags.Invert) == ConditionComponentFieldOperatorFlags.Invert;
			switch (rule.Settings)
			{
			case CombineMode.IpAddressOrRange:
			{
				bool isRange = false;
				if (value != null)
				{
					// A value that fails to parse, or parses to a single address, is shown as a
					// single-address kind, and ValidateInput then judges the text.
					IPRange range = IPRange.ParseOrNull(value);
					if (range != null && !range.IsSingle())
					{
						isRange = true;
					}
				}
				isAddress = true;
				this.kindCombo.SelectedItem = (inverted ? (isRange ? AccessRuleEditor.notIpRangeItem : AccessRuleEditor.notIpAddressItem) : (isRange ? AccessRuleEditor.ipRangeItem : AccessRuleEditor.ipAddressItem));
				break;
			}
			case CombineMode.UserName:
				this.kindCombo.SelectedItem = (inverted ? AccessRuleEditor.notUserNameItem : AccessRuleEditor.userNameItem);
				break;
			case CombineMode.DomainName:
				this.kindCombo.SelectedItem = (inverted ? AccessRuleEditor.notDomainNameItem : AccessRuleEditor.domainNameItem);
				break;
			case CombineMode.ComputerName:
				this.kindCombo.SelectedItem = (inverted ? AccessRuleEditor.notComputerNameItem : AccessRuleEditor.computerNameItem);
				break;
			case CombineMode.IpAddress:
				isAddress = true;
				this.kindCombo.SelectedItem = (inverted ? AccessRuleEditor.notIpAddressItem : AccessRuleEditor.ipAddressItem);
				break;
			// Any other CombineMode has no item here and aborts loading.
			default:
				throw new ArgumentOutOfRangeException();
			}
			string text = value ?? string.Empty;
			(isAddress ? this.ipTextBox : this.valueTextBox).Text = text;
			this.kindCombo.IsEnabled = !this.isReadOnly;
			this.valueTextBox.IsReadOnly = this.isReadOnly;
			this.ipTextBox.IsReadOnly = this.isReadOnly;
			// For example, Policy = Invert | TypeSpecific2 gives typeSpecific2Enabled true and
			// typeSpecific1Enabled false.
			this.typeSpecific2Enabled = ((rule.Policy & ConditionComponentFieldOperatorFlags.TypeSpecific2) == ConditionComponentFieldOperatorFlags.TypeSpecific2);
			this.typeSpecific1Enabled = ((rule.Policy & ConditionComponentFieldOperatorFlags.TypeSpecific1) == ConditionComponentFieldOperatorFlags.TypeSpecific1);
			// Called last so the menu reflects the flags just read; it also raises NotifyChanged
			// for the loaded state.
			this.BuildOptionsMenu();
		}

		/// <summary>
		/// Rebuilds the whole context menu each time rather than updating check marks, so each
		/// toggle handler just flips its field and calls back here; items are disabled in read-only
		/// mode, and the method ends by notifying the host.
		/// </summary>
		private void BuildOptionsMenu()
		{
			ContextMenu contextMenu = new ContextMenu();
			MenuItem menuItem = new MenuItem
			{
				Header = StringTable.Lookup(-274393028)
			};
			MenuItem menuItem2 = new MenuItem
			{
				Header = StringTable.Lookup(-274393017)
			};
			menuItem.IsChecked = this.typeSpecific2Enabled;
			menuItem.IsEnabled = !this.isReadOnly;
			menuItem2.IsChecked = this.typeSpecific1Enabled;
			menuItem2.IsEnabled = !this.isReadOnly;
			menuItem.Click += this.OnTypeSpecific2Click;
			menuItem2.Click += this.OnTypeSpecific1Click;
			contextMenu.Items.Add(menuItem);
			contextMenu.Items.Add(menuItem2);
			this.popupButton.PopupMenu = contextMenu;
			this.changeNotifier.NotifyChanged();
		}

		private static bool IsAddressItem(ChoiceItem item)
		{
			return item == AccessRuleEditor.ipRangeItem || item == AccessRuleEditor.notIpRangeItem || item == AccessRuleEditor.ipAddressItem || item == AccessRuleEditor.notIpAddressItem;
		}

		private static bool IsSingleAddressItem(ChoiceItem item)
		{
			return item == AccessRuleEditor.ipAddressItem || item == AccessRuleEditor.notIpAddressItem;
		}

		private void OnKindSelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// Comparing the previous and new item lets text follow the user when switching between
			// address and name kinds, but not between two address kinds, which share ipTextBox.
			ChoiceItem removed = e.RemovedItems.OfType<ChoiceItem>().FirstOrDefault<ChoiceItem>();
			ChoiceItem added = e.AddedItems.OfType<ChoiceItem>().FirstOrDefault<ChoiceItem>();
			if (added != null)
			{
				if (AccessRuleEditor.IsAddressItem(added))
				{
					this.ipTextBox.Visibility = Visibility.Visible;
					this.valueTextBox.Visibility = Visibility.Collapsed;
					this.addressHintPanel.Visibility = Visibility.Visible;
					// The options menu is unavailable while an address kind is selected.
					this.popupButton.IsEnabled = false;
					if (removed != null && !AccessRuleEditor.IsAddressItem(removed))
					{
						// Name text is carried over only if it already parses as an IP range, so
						// an arbitrary name is not copied into the IP box.
						if (IPRange.ParseOrNull(this.valueTextBox.Text) != null)
						{
							this.ipTextBox.Text = this.valueTextBox.Text;
						}
					}
				}
				else
				{
					this.ipTextBox.Visibility = Visibility.Collapsed;
					this.addressHintPanel.Visibility = Visibility.Collapsed;
					this.valueTextBox.Visibility = Visibility.Visible;
					this.popupButton.IsEnabled = true;
					if (removed != null && AccessRuleEditor.IsAddressItem(removed))
					{
						// In the other direction the IP text is copied unconditionally.
						this.valueTextBox.Text = this.ipTextBox.Text;
					}
				}
			}
			this.ValidateInput();
		}

		private void OnAddressTextChanged(object sender, TextChangedEventArgs e)
		{
			this.ValidateInput();
		}

		/// <summary>
		/// Single-address kinds need text that parses to exactly one address; range kinds accept
		/// any parseable range and show the warning label; other kinds leave valid false, which
		/// GetSnapshot ignores because it checks isInputValid only for address kinds. With no
		/// selection the old flag is kept, and the host is notified in every case.
		/// </summary>
		private void ValidateInput()
		{
			ChoiceItem item = this.kindCombo.SelectedItem as ChoiceItem;
			if (item != null)
			{
				bool valid = false;
				this.warningLabel.Visibility = Visibility.Collapsed;
				if (AccessRuleEditor.IsSingleAddressItem(item))
				{
					IPRange range = IPRange.ParseOrNull(this.ipTextBox.Text);
					if (range != null && range.IsSingle())
					{
						valid = true;
					}
					else
					{
						valid = false;
					}
				}
				else if (AccessRuleEditor.IsAddressItem(item))
				{
					this.warningLabel.Visibility = Visibility.Visible;
					valid = (IPRange.ParseOrNull(this.ipTextBox.Text) != null);
				}
				this.isInputValid = valid;
			}
			this.changeNotifier.NotifyChanged();
		}

		/// <summary>
		/// Observers see the errors from the most recent GetSnapshot call.
		/// </summary>
		public ICurrentValue<ImmutableList<ValidationMessage>> PendingResultSource
		{
			get
			{
				return this.validationErrors.CurrentValue;
			}
		}

		EditorMetadata ICriteriaNode.GetProvider()
		{
			return this;
		}

		ICurrentValue<ImmutableList<ValidationMessage>> IListProvider.GetItemsAsync() => this.PendingResultSource;

		/// <summary>
		/// Returns either a fresh record with an empty error list or a null record with exactly one
		/// message, and stores that list in validationErrors; the three null checks catch a control
		/// that has not been loaded or has no selection.
		/// </summary>
		public ValueTuple<ConditionComponentMsgPack, ImmutableList<ValidationMessage>> GetSnapshot()
		{
			if (this.rule == null || this.kindCombo.SelectedItem == null || this.attribute == null)
			{
				ImmutableList<ValidationMessage> immutableList = ImmutableList<ValidationMessage>.Empty.Add(new ValidationMessage(StringTable.Lookup(-274398629)));
				this.validationErrors.Update(immutableList);
				return new ValueTuple<ConditionComponentMsgPack, ImmutableList<ValidationMessage>>(null, immutableList);
			}
			ChoiceItem item = (ChoiceItem)this.kindCombo.SelectedItem;
			ValueTuple<CombineMode, bool> valueTuple = AccessRuleEditor.kindsByItem[item];
			CombineMode kind = valueTuple.Item1;
			bool inverted = valueTuple.Item2;
			// Name kinds take valueTextBox; address kinds replace it with ipTextBox after the
			// cached validity check passes.
			string text = this.valueTextBox.Text;
			if (AccessRuleEditor.IsAddressItem(item))
			{
				if (!this.isInputValid)
				{
					ImmutableList<ValidationMessage> immutableList = ImmutableList<ValidationMessage>.Empty.Add(new ValidationMessage(StringTable.Lookup(-274392968)));
					this.validationErrors.Update(immutableList);
					return new ValueTuple<ConditionComponentMsgPack, ImmutableList<ValidationMessage>>(null, immutableList);
				}
				text = this.ipTextBox.Text;
			}
			this.validationErrors.Update(ImmutableList<ValidationMessage>.Empty);
			// The record uses the attribute's ids, the mapped kind, the text wrapped in a
			// RuleValue and flags rebuilt from the item's invert bit and the two toggles; for
			// example, notIpRangeItem with only typeSpecific1 on gives Invert | TypeSpecific1.
			return new ValueTuple<ConditionComponentMsgPack, ImmutableList<ValidationMessage>>(new ServiceConfigRecord(this.attribute.DetectorInfoId, this.attribute.Identifier, kind, new RuleValue(text), (inverted ? ConditionComponentFieldOperatorFlags.Invert : ConditionComponentFieldOperatorFlags.None) | (this.typeSpecific2Enabled ? ConditionComponentFieldOperatorFlags.TypeSpecific2 : ConditionComponentFieldOperatorFlags.None) | (this.typeSpecific1Enabled ? ConditionComponentFieldOperatorFlags.TypeSpecific1 : ConditionComponentFieldOperatorFlags.None), null), ImmutableList<ValidationMessage>.Empty);
		}

		/// <summary>
		/// Name text is not validated here, only reported as a change.
		/// </summary>
		private void OnValueTextChanged(object sender, TextChangedEventArgs e)
		{
			this.changeNotifier.NotifyChanged();
		}

		private void OnTypeSpecific2Click(object sender, RoutedEventArgs e)
		{
			this.typeSpecific2Enabled = !this.typeSpecific2Enabled;
			this.BuildOptionsMenu();
		}

		private void OnTypeSpecific1Click(object sender, RoutedEventArgs e)
		{
			this.typeSpecific1Enabled = !this.typeSpecific1Enabled;
			this.BuildOptionsMenu();
		}

		/// <summary>
		/// Display wrapper compared by reference; the static instances serve as keys in kindsByItem
		/// and in the IsAddressItem checks.
		/// </summary>
		private sealed class ChoiceItem
		{
			private readonly string displayName;

			public ChoiceItem(string displayName)
			{
				this.displayName = displayName;
			}

			public string DisplayName => displayName;

			/// <summary>
			/// Supplies the text the combo shows for the item.
			/// </summary>
			public override string ToString()
			{
				return this.DisplayName;
			}
		}
	}
}
