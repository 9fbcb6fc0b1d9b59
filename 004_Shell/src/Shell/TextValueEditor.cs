using System.Collections.Immutable;
using System.Windows.Controls;
using Obvilin.Service.Shared;

namespace Shell
{
    /// <summary>
    /// Edits a condition on a text field: the text and whether the condition holds or is inverted.
    /// The stored comparison and its other flags are kept as loaded.
    /// </summary>
    public sealed class TextValueEditor : UserControl, ICriteriaNode
    {
        private static readonly ChoiceItem isChoice = new ChoiceItem(StringTable.Lookup(-274398498));
        private static readonly ChoiceItem isNotChoice = new ChoiceItem(StringTable.Lookup(-274398514));

        private readonly ComboBox invertCombo = new ComboBox();
        private readonly TextBox valueTextBox = new TextBox { MinWidth = 160 };

        private ConditionContext attribute;
        private ServiceConfigRecord descriptor;
        private IChangeNotifier changeNotifier;

        public TextValueEditor()
        {
            invertCombo.Items.Add(isChoice);
            invertCombo.Items.Add(isNotChoice);
            var panel = new StackPanel { Orientation = Orientation.Horizontal };
            panel.Children.Add(invertCombo);
            panel.Children.Add(valueTextBox);
            Content = panel;
        }

        public void Bind(ConditionContext attribute, ServiceConfigRecord descriptor, IChangeNotifier changeNotifier, bool readOnly)
        {
            this.attribute = attribute;
            this.descriptor = descriptor;
            this.changeNotifier = changeNotifier;
            invertCombo.SelectedItem = (descriptor.Policy & ConditionComponentFieldOperatorFlags.Invert) == ConditionComponentFieldOperatorFlags.Invert ? isNotChoice : isChoice;
            valueTextBox.Text = (descriptor.Schedule as RuleValue)?.Value ?? string.Empty;
            invertCombo.IsEnabled = !readOnly;
            valueTextBox.IsReadOnly = readOnly;
            invertCombo.SelectionChanged += (sender, e) => this.changeNotifier.NotifyChanged();
            valueTextBox.TextChanged += (sender, e) => this.changeNotifier.NotifyChanged();
        }

        public (ConditionComponentMsgPack?, ImmutableList<ValidationMessage>) GetSnapshot()
        {
            if (descriptor == null || attribute == null)
            {
                return (null, ImmutableList<ValidationMessage>.Empty.Add(new ValidationMessage(StringTable.Lookup(-274398629))));
            }

            var flags = descriptor.Policy & ~ConditionComponentFieldOperatorFlags.Invert;
            if (invertCombo.SelectedItem == isNotChoice)
            {
                flags |= ConditionComponentFieldOperatorFlags.Invert;
            }

            return (new ServiceConfigRecord(attribute.DetectorInfoId, attribute.Identifier, descriptor.Settings, new RuleValue(valueTextBox.Text), flags, descriptor.Metadata), ImmutableList<ValidationMessage>.Empty);
        }

        EditorMetadata? ICriteriaNode.GetProvider()
        {
            return null;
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
