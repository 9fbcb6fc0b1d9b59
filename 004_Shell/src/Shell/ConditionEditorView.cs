using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Globalization;
using System.Windows.Controls;
using Obvilin.Service.Shared;

namespace Shell
{
    /// <summary>
    /// Edits a condition on a whole-number field: a comparison (as the schedule editor offers them;
    /// "not equal" is Equal with the Invert flag) and the number.
    /// </summary>
    public sealed class ConditionEditorView : UserControl, ICriteriaNode, EditorMetadata
    {
        private static readonly ChoiceItem equalChoice = new ChoiceItem(StringTable.Lookup(-274391255));
        private static readonly ChoiceItem notEqualChoice = new ChoiceItem(StringTable.Lookup(-274391201));
        private static readonly ChoiceItem lessOrEqualChoice = new ChoiceItem(StringTable.Lookup(-274391183));
        private static readonly ChoiceItem lessChoice = new ChoiceItem(StringTable.Lookup(-274391195));
        private static readonly ChoiceItem greaterOrEqualChoice = new ChoiceItem(StringTable.Lookup(-274391164));
        private static readonly ChoiceItem greaterChoice = new ChoiceItem(StringTable.Lookup(-274391106));

        private static readonly Dictionary<ChoiceItem, (CombineMode, bool)> comparisons = new Dictionary<ChoiceItem, (CombineMode, bool)>
        {
            { equalChoice, (CombineMode.Equal, false) },
            { notEqualChoice, (CombineMode.Equal, true) },
            { lessOrEqualChoice, (CombineMode.LessThanOrEqual, false) },
            { lessChoice, (CombineMode.LessThan, false) },
            { greaterOrEqualChoice, (CombineMode.GreaterThanOrEqual, false) },
            { greaterChoice, (CombineMode.GreaterThan, false) }
        };

        private readonly ComboBox operatorCombo = new ComboBox();
        private readonly TextBox valueTextBox = new TextBox { MinWidth = 100 };
        private readonly MutableCurrentValue<ImmutableList<ValidationMessage>> messages = new MutableCurrentValue<ImmutableList<ValidationMessage>>(ImmutableList<ValidationMessage>.Empty, null);

        private ConditionContext attribute;
        private ServiceConfigRecord descriptor;
        private IChangeNotifier changeNotifier;

        public ConditionEditorView()
        {
            foreach (var choice in comparisons.Keys)
            {
                operatorCombo.Items.Add(choice);
            }

            var panel = new StackPanel { Orientation = Orientation.Horizontal };
            panel.Children.Add(operatorCombo);
            panel.Children.Add(valueTextBox);
            Content = panel;
        }

        public void Bind(ConditionContext attribute, ServiceConfigRecord descriptor, IChangeNotifier changeNotifier, bool readOnly)
        {
            this.attribute = attribute;
            this.descriptor = descriptor;
            this.changeNotifier = changeNotifier;
            var invert = (descriptor.Policy & ConditionComponentFieldOperatorFlags.Invert) == ConditionComponentFieldOperatorFlags.Invert;
            foreach (var pair in comparisons)
            {
                if (pair.Value == (descriptor.Settings, invert))
                {
                    operatorCombo.SelectedItem = pair.Key;
                }
            }

            valueTextBox.Text = descriptor.Schedule is LongValue number ? number.Value.ToString(CultureInfo.CurrentCulture) : string.Empty;
            operatorCombo.IsEnabled = !readOnly;
            valueTextBox.IsReadOnly = readOnly;
            operatorCombo.SelectionChanged += (sender, e) => this.changeNotifier.NotifyChanged();
            valueTextBox.TextChanged += (sender, e) => this.changeNotifier.NotifyChanged();
        }

        public (ConditionComponentMsgPack?, ImmutableList<ValidationMessage>) GetSnapshot()
        {
            if (descriptor == null || attribute == null || !(operatorCombo.SelectedItem is ChoiceItem choice))
            {
                return Fail(StringTable.Lookup(-274398629));
            }

            if (!long.TryParse(valueTextBox.Text.Trim(), NumberStyles.Integer, CultureInfo.CurrentCulture, out var value))
            {
                return Fail("A whole number is required.");
            }

            messages.Update(ImmutableList<ValidationMessage>.Empty);
            var (kind, invert) = comparisons[choice];
            return (new ServiceConfigRecord(attribute.DetectorInfoId, attribute.Identifier, kind, new LongValue(value), invert ? ConditionComponentFieldOperatorFlags.Invert : ConditionComponentFieldOperatorFlags.None, null), ImmutableList<ValidationMessage>.Empty);
        }

        private (ConditionComponentMsgPack?, ImmutableList<ValidationMessage>) Fail(string text)
        {
            var errors = ImmutableList<ValidationMessage>.Empty.Add(new ValidationMessage(text));
            messages.Update(errors);
            return (null, errors);
        }

        EditorMetadata? ICriteriaNode.GetProvider()
        {
            return this;
        }

        ICurrentValue<ImmutableList<ValidationMessage>> IListProvider.GetItemsAsync()
        {
            return messages.CurrentValue;
        }

        private sealed class ChoiceItem
        {
            private readonly string displayName;

            public ChoiceItem(string displayName)
            {
                this.displayName = displayName;
            }

            public override string ToString() => displayName;
        }
    }
}
