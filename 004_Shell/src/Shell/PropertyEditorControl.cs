/*
 * Lets the user pick a field from a resolver-named list and hosts a value editor chosen by that
 * field's type, exposing the hosted editor's result through ICriteriaNode. Load must run first: it
 * stores the menu model, resolver, notifier, read-only flag and scope, builds the sorted entry
 * list and remembers the entry equal to RuleTreeEditor's boolean field. ApplyDescriptor then
 * matches a stored record to an entry and picks either the tri-state view for that boolean field
 * or a per-type editor. UpdateEditor hosts at most one child editor, cached in fields that
 * ClearEditors resets together. GetValidationResult forwards to that editor.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Obvilin.Service.Shared;

namespace Shell
{
	public sealed partial class PropertyEditorControl : UserControl, ICriteriaNode
	{
		/// <summary>
		/// Pairs a field with its label; ToString returns the label, so a list control showing
		/// items by ToString displays it.
		/// </summary>
		private sealed class OptionEntry
		{
			private readonly string displayName;

			private readonly ConditionContext field;

			public string DisplayName => displayName;

			public OptionEntry(ConditionContext value, string name)
			{
				field = value;
				// A null name falls back to a looked-up prefix followed by the field's identifier.
				displayName = name ?? (StringTable.Lookup(-274379132) + value.Identifier);
			}

			public ConditionContext GetValue()
			{
				return field;
			}

			public override string ToString()
			{
				return DisplayName;
			}
		}

		private bool isLoaded;

		private OptionEntry selectedEntry;

		private ICriteriaNode contentEditor;

		private DetectorNameResolver dropPolicy;

		/// <summary>
		/// Built by Load in display order and searched by ApplyDescriptor, so ApplyDescriptor needs
		/// Load to have run first.
		/// </summary>
		private IReadOnlyList<OptionEntry> entries;

		private Guid scope;

		private bool readOnly;

		private ServiceConfigRecord descriptor;

		/// <summary>
		/// Null until ApplyDescriptor runs with a known boolean field; only true selects the
		/// tri-state view, since UpdateEditor reads null as false.
		/// </summary>
		private bool? isMatched;

		/// <summary>
		/// Stays null when no loaded field matches the boolean field, and then ApplyDescriptor
		/// leaves isMatched unset.
		/// </summary>
		private ConditionContext matchField;

		/// <summary>
		/// Editor caches: each new editor is built only after ClearEditors, so at most one of these
		/// is non-null.
		/// </summary>
		private TextValueEditor textEditor;

		private LicenseModeSelector licenseModeSelector;

		private CountryFilterControl countryFilter;

		private AccessRuleEditor accessRuleEditor;

		private TriStateSelector triStateSelector;

		private ConditionEditorView conditionEditor;

		private EnumeratedValueEditorView optionEditor;

		private ScheduleEditorControl scheduleEditor;

		private IChangeNotifier changeNotifier;

		private FilterMenuModel options;

		public PropertyEditorControl()
		{
			InitializeComponent();
		}

		internal ICriteriaNode GetContentEditor()
		{
			return contentEditor;
		}

		private void SetContentEditor(ICriteriaNode editor)
		{
			contentEditor = editor;
		}

		internal void Load(FilterMenuModel source, DetectorNameResolver resolver, IChangeNotifier notifier, bool isReadOnly, Guid scopeId)
		{
			readOnly = isReadOnly;
			options = source;
			dropPolicy = resolver;
			scope = scopeId;
			changeNotifier = notifier;
			isLoaded = true;
			ImmutableList<ConditionContext> fields = source.GetItems();
			// Start with the selector hidden and the match panel shown; ApplyDescriptor may swap
			// these.
			valueSelector.Visibility = Visibility.Collapsed;
			matchPanel.Visibility = Visibility.Visible;
			ConditionContext current;
			ConditionContext booleanField = RuleTreeEditor.GetBooleanField();
			List<OptionEntry> list = new List<OptionEntry>();
			// Fields are grouped by detector id; groups sort by a looked-up prefix plus the key,
			// and fields without a detector id form one group sorted under a separate looked-up
			// label.
			IEnumerable<IGrouping<string, ConditionContext>> groups = Enumerable.OrderBy(fields.GroupBy((ConditionContext value) => value.DetectorInfoId), delegate(IGrouping<string, ConditionContext> grouping)
			{
				if (grouping.Key != null)
				{
					return StringTable.Lookup(-274398250) + grouping.Key;
				}
				return StringTable.Lookup(-274366546);
			});
			foreach (IGrouping<string, ConditionContext> group in groups)
			{
				// Within a group each field is named by the resolver from a fixed looked-up
				// string, its detector id (empty when null) and its identifier, then sorted by
				// that name; a null name gets OptionEntry's fallback label.
				IOrderedEnumerable<(ConditionContext Parameter, string DisplayName)> orderedEnumerable = Enumerable.OrderBy(group.Select((ConditionContext value) => (Parameter: value, DisplayName: resolver.ResolveExtraFieldName(StringTable.Lookup(-274380560), value.DetectorInfoId ?? string.Empty, value.Identifier))), delegate((ConditionContext Parameter, string DisplayName) candidate)
				{
					return candidate.DisplayName;
				});
				foreach (var pair in orderedEnumerable)
				{
					current = pair.Parameter;
					string displayName = pair.DisplayName;
					OptionEntry entry = new OptionEntry(current, displayName);
					list.Add(entry);
					// If several fields match the boolean field, the last one in sort order is
					// kept.
					if (current.DetectorInfoId == booleanField.DetectorInfoId && current.Identifier == booleanField.Identifier)
					{
						matchField = current;
					}
				}
			}
			entries = list;
			// Drag is set up on both panels only when editable.
			if (!isReadOnly)
			{
				BindingHelper.EnableDrag(matchPanel, () => !isReadOnly, null, scopeId, source);
				BindingHelper.EnableDrag(mismatchPanel, () => !isReadOnly, null, scopeId, source);
			}
		}

		public void ApplyDescriptor(ServiceConfigRecord value)
		{
			descriptor = value;
			// The record's DisplayName is compared with the detector id and its ServiceUrl with
			// the identifier; with no match the label shows the looked-up fallback text.
			selectedEntry = Enumerable.FirstOrDefault(entries, (OptionEntry candidate) => candidate.GetValue().DetectorInfoId == value.DisplayName && candidate.GetValue().Identifier == value.ServiceUrl);
			currentValueLabel.Content = selectedEntry?.DisplayName ?? StringTable.Lookup(-274379132);
			ConditionContext field = matchField;
			if (field != null)
			{
				// A record naming the boolean field shows only the mismatch panel and switches to
				// the tri-state view.
				if (value.DisplayName == field.DetectorInfoId && value.ServiceUrl == field.Identifier)
				{
					mismatchPanel.Visibility = Visibility.Visible;
					valueSelector.Visibility = Visibility.Collapsed;
					matchPanel.Visibility = Visibility.Collapsed;
					isMatched = true;
					UpdateEditor();
				}
				else
				{
					// Otherwise the boolean field's entry is removed from the selector items,
					// found by reference, so it cannot be picked as an ordinary value.
					OptionEntry entry = Enumerable.FirstOrDefault(from candidate in valueSelector.Items.OfType<OptionEntry>()
						where ReferenceEquals(candidate.GetValue(), field)
						select candidate);
					if (entry != null)
					{
						valueSelector.Items.Remove(entry);
					}
					isMatched = false;
				}
			}
			UpdateEditor();
		}

		private void OnValueSelectorSelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (valueSelector.SelectedItem is OptionEntry entry)
			{
				selectedEntry = entry;
			}
			if (!isLoaded)
			{
				UpdateEditor();
			}
		}

		private void UpdateEditor()
		{
			if (!isMatched.GetValueOrDefault())
			{
				OptionEntry entry = selectedEntry;
				if (entry != null)
				{
					// In each case a new editor is built only when that kind's cache is null;
					// otherwise the current instance is kept. Without a stored descriptor, each
					// editor gets a default record with no operator flags.
					switch (entry.GetValue().Type)
					{
					case ExtraFieldKind.String:
						// String fields split by characteristic: country code, then IP address,
						// then a resolvable enumerated group, else plain text.
						if (entry.GetValue().Characteristic == FieldCharacteristic.ISO3166_1CountryCode)
						{
							if (countryFilter != null)
							{
								break;
							}
							ClearEditors();
							CountryFilterControl countryControl = new CountryFilterControl();
							// Default for country codes: In with an empty code list.
							countryControl.Bind(entry.GetValue(), descriptor ?? new ServiceConfigRecord(entry.GetValue().DetectorInfoId, entry.GetValue().Identifier, CombineMode.In, new CountryCodeList(Array.Empty<string>()), ConditionComponentFieldOperatorFlags.None, null), changeNotifier, readOnly);
							countryFilter = countryControl;
							editorHost.Content = countryControl;
						}
						else if (entry.GetValue().Characteristic == FieldCharacteristic.IPAddress)
						{
							if (accessRuleEditor != null)
							{
								break;
							}
							ClearEditors();
							AccessRuleEditor ruleEditor = new AccessRuleEditor();
							// Default for an IP address: InSubnet with an empty value.
							ruleEditor.LoadRule(entry.GetValue(), descriptor ?? new ServiceConfigRecord(entry.GetValue().DetectorInfoId, entry.GetValue().Identifier, CombineMode.InSubnet, new RuleValue(string.Empty), ConditionComponentFieldOperatorFlags.None, null), changeNotifier, readOnly);
							accessRuleEditor = ruleEditor;
							editorHost.Content = ruleEditor;
						}
						else if (entry.GetValue().EnumeratedValueGroupIdentifier != null && dropPolicy.ResolveEnumeratedValueGroup(StringTable.Lookup(-274380560), entry.GetValue().DetectorInfoId ?? string.Empty, entry.GetValue().EnumeratedValueGroupIdentifier) is EnumeratedValueGroupModel parameterDefinition)
						{
							// Reached only when the field names an enumerated group and the
							// resolver returns an EnumeratedValueGroupModel for it; otherwise
							// control falls to the text editor.
							if (optionEditor != null)
							{
								break;
							}
							ClearEditors();
							EnumeratedValueEditorView valueEditor = new EnumeratedValueEditorView();
							// The String default reuses an empty CountryCodeList as its value
							// list.
							valueEditor.Bind(entry.GetValue(), descriptor ?? new ServiceConfigRecord(entry.GetValue().DetectorInfoId, entry.GetValue().Identifier, CombineMode.In, new CountryCodeList(Array.Empty<string>()), ConditionComponentFieldOperatorFlags.None, null), parameterDefinition, changeNotifier, options, readOnly);
							optionEditor = valueEditor;
							editorHost.Content = valueEditor;
						}
						else if (textEditor == null)
						{
							ClearEditors();
							TextValueEditor textControl = new TextValueEditor();
							// Default for plain text: Equal to an empty string.
							textControl.Bind(entry.GetValue(), descriptor ?? new ServiceConfigRecord(entry.GetValue().DetectorInfoId, entry.GetValue().Identifier, CombineMode.Equal, new RuleValue(string.Empty), ConditionComponentFieldOperatorFlags.None, null), changeNotifier, readOnly);
							textEditor = textControl;
							editorHost.Content = textControl;
						}
						break;
					case ExtraFieldKind.Boolean:
						if (licenseModeSelector != null)
						{
							break;
						}
						ClearEditors();
						LicenseModeSelector modeSelector = new LicenseModeSelector();
						// Default for a Boolean field: Equal to true.
						modeSelector.Load(entry.GetValue(), descriptor ?? new ServiceConfigRecord(entry.GetValue().DetectorInfoId, entry.GetValue().Identifier, CombineMode.Equal, new BoolLiteral(true), ConditionComponentFieldOperatorFlags.None, null), changeNotifier, readOnly);
						licenseModeSelector = modeSelector;
						editorHost.Content = modeSelector;
						break;
					case ExtraFieldKind.Long:
						// Long fields use the enumerated editor when their group resolves, with an
						// empty long list as default; else a condition editor defaulting to Equal
						// 0.
						if (entry.GetValue().EnumeratedValueGroupIdentifier != null && dropPolicy.ResolveEnumeratedValueGroup(StringTable.Lookup(-274380560), entry.GetValue().DetectorInfoId ?? string.Empty, entry.GetValue().EnumeratedValueGroupIdentifier) is EnumeratedValueGroupModel parameterDefinition2)
						{
							if (optionEditor != null)
							{
								break;
							}
							ClearEditors();
							EnumeratedValueEditorView longValueEditor = new EnumeratedValueEditorView();
							longValueEditor.Bind(entry.GetValue(), descriptor ?? new ServiceConfigRecord(entry.GetValue().DetectorInfoId, entry.GetValue().Identifier, CombineMode.In, new LongListPayload(Array.Empty<long>()), ConditionComponentFieldOperatorFlags.None, null), parameterDefinition2, changeNotifier, options, readOnly);
							optionEditor = longValueEditor;
							editorHost.Content = longValueEditor;
						}
						else if (conditionEditor == null)
						{
							ClearEditors();
							ConditionEditorView conditionView = new ConditionEditorView();
							conditionView.Bind(entry.GetValue(), descriptor ?? new ServiceConfigRecord(entry.GetValue().DetectorInfoId, entry.GetValue().Identifier, CombineMode.Equal, new LongValue(0L), ConditionComponentFieldOperatorFlags.None, null), changeNotifier, readOnly);
							conditionEditor = conditionView;
							editorHost.Content = conditionView;
						}
						break;
					case ExtraFieldKind.TimestampUTC:
						if (scheduleEditor == null)
						{
							ClearEditors();
							ScheduleEditorControl scheduleControl = new ScheduleEditorControl();
							// A new time value defaults to the current UTC instant and, unlike the
							// other defaults, carries an empty TextSetting2 as its last argument.
							scheduleControl.LoadSetting(entry.GetValue(), options, descriptor ?? new ServiceConfigRecord(entry.GetValue().DetectorInfoId, entry.GetValue().Identifier, CombineMode.Equal, new TimestampMessage(DateTime.UtcNow), ConditionComponentFieldOperatorFlags.None, new TextSetting2(string.Empty)), changeNotifier, readOnly);
							scheduleEditor = scheduleControl;
							editorHost.Content = scheduleControl;
						}
						break;
					}
				}
			}
			else if (triStateSelector == null)
			{
				// Built only while no tri-state view is cached and the boolean field is known.
				ConditionContext field = matchField;
				if (field != null)
				{
					ClearEditors();
					TriStateSelector selector = new TriStateSelector();
					bool? state = null;
					ServiceConfigRecord current = descriptor;
					// Only an Equal record holding a BoolLiteral yields a state; any other record,
					// or none, leaves it null. Example: Equal, literal true, Invert flag set gives
					// false; without Invert it gives true.
					if (current != null && current.Schedule is BoolLiteral literal && current.Settings == CombineMode.Equal)
					{
						state = ((current.Policy & ConditionComponentFieldOperatorFlags.Invert) == ConditionComponentFieldOperatorFlags.Invert) ? !literal.Value : literal.Value;
					}
					selector.SetContext(field, changeNotifier, readOnly);
					selector.SetSelectedState(state);
					triStateSelector = selector;
					editorHost.Content = selector;
				}
			}
			// Whatever the host holds after the branches decides the content editor; an empty
			// host, or content not implementing ICriteriaNode, gives null.
			if (editorHost.Content is ICriteriaNode editor)
			{
				SetContentEditor(editor);
			}
			else
			{
				SetContentEditor(null);
			}
			// Raised on every call, including when an existing editor was kept.
			changeNotifier.NotifyChanged();
		}

		/// <summary>
		/// Resets every cache and empties the host, so the next branch in UpdateEditor builds its
		/// editor anew.
		/// </summary>
		private void ClearEditors()
		{
			textEditor = null;
			countryFilter = null;
			accessRuleEditor = null;
			licenseModeSelector = null;
			triStateSelector = null;
			conditionEditor = null;
			optionEditor = null;
			scheduleEditor = null;
			editorHost.Content = null;
		}

		public (ConditionComponentMsgPack, ImmutableList<ValidationMessage>) GetValidationResult()
		{
			ICriteriaNode editor = GetContentEditor();
			if (editor != null)
			{
				return editor.GetSnapshot();
			}
			// With no editor, the result has no component and one looked-up validation message.
			ImmutableList<ValidationMessage> errors = ImmutableList<ValidationMessage>.Empty.Add(new ValidationMessage(StringTable.Lookup(-274398243)));
			return (null, errors);
		}

		(ConditionComponentMsgPack, ImmutableList<ValidationMessage>) ICriteriaNode.GetSnapshot()
		{
			// The interface snapshot is the same result as GetValidationResult.
			return GetValidationResult();
		}

		EditorMetadata ICriteriaNode.GetProvider()
		{
			// Null when no editor is hosted.
			return GetContentEditor()?.GetProvider();
		}

		public void DisableValueSelector()
		{
			// Only the selector is disabled; the panels and hosted editor keep their own read-only
			// state.
			valueSelector.IsEnabled = false;
		}
	}
}
