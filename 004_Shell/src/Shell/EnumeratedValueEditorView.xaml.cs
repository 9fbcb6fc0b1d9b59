using Obvilin.BlipData.Common;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Windows.Controls;
using Obvilin.Service.Shared;

namespace Shell
{
    /// <summary>
    /// A view to edit criteria whose value is one of a list of text or numeric values.
    /// </summary>
    public sealed partial class EnumeratedValueEditorView : UserControl, ICriteriaNode
    {
        /// <summary>
        /// The kind of values loaded into the value selector.
        /// </summary>
        private enum SelectionKind
        {
            None,
            Longs,
            Strings
        }

        /// <summary>
        /// The kind of values currently loaded into the value selector.
        /// </summary>
        private SelectionKind selectionKind;

        /// <summary>
        /// The attribute which this View is editing.
        /// </summary>
        private ConditionContext? attribute;

        /// <summary>
        /// The current value descriptor which this View is showing.
        /// </summary>
        private ServiceConfigRecord? descriptor;

        /// <summary>
        /// Receives notice whenever the user changes the value.
        /// </summary>
        private IChangeNotifier notifier = null!;

        /// <summary>
        /// A flag indicating that the view is operating in read only mode.
        /// </summary>
        private bool isReadOnly;

        /// <summary>
        /// A static instance of the including option in the combobox.
        /// </summary>
        private static readonly DisplayItem IncludeOption = new DisplayItem("True");

        /// <summary>
        /// A static instance of the excluding option in the combobox.
        /// </summary>
        private static readonly DisplayItem ExcludeOption = new DisplayItem("False");

        /// <summary>
        /// Constructs a new EditorView instance.
        /// </summary>
        public EnumeratedValueEditorView()
        {
            InitializeComponent();
            // The same static instances are added in every view. BuildValue compares SelectedItem
            // to them by reference, so these exact objects must remain the items.
            ValueComboBox.Items.Add(IncludeOption);
            ValueComboBox.Items.Add(ExcludeOption);
        }

        /// <summary>
        /// Populates the view with the specified data.
        /// </summary>
        /// <param name="attribute">The attribute being edited.</param>
        /// <param name="descriptor">The current value of the criterion.</param>
        /// <param name="definition">The option definition used to find the matching value group.</param>
        /// <param name="notifier">Receives notice whenever the user changes the value.</param>
        /// <param name="optionSource">The source of the named value groups.</param>
        /// <param name="isReadOnly">A value indicating that the View is in read-only mode.</param>
        public void Bind(ConditionContext attribute, ServiceConfigRecord descriptor, EnumeratedValueGroupModel definition,
            IChangeNotifier notifier, FilterMenuModel optionSource, bool isReadOnly)
        {
            // The notifier must be assigned before SelectedItem is set below. Setting SelectedItem
            // raises SelectionChanged, and that handler calls notifier.NotifyChanged.
            this.isReadOnly = isReadOnly;
            this.attribute = attribute;
            this.notifier = notifier;
            this.descriptor = descriptor;

            IReadOnlyList<string>? strings = null;
            IReadOnlyList<long>? longs = null;
            // Only the Invert bit is tested. Any other bits in Policy do not affect which combobox
            // option is chosen.
            var isInverted = (descriptor.Policy & ConditionComponentFieldOperatorFlags.Invert) == ConditionComponentFieldOperatorFlags.Invert;

            // A descriptor that is already a list keeps its values and polarity. Any other kind
            // starts an empty list typed from the attribute, with the including option selected.
            if (descriptor.Settings == CombineMode.List)
            {
                ValueComboBox.SelectedItem = isInverted ? ExcludeOption : IncludeOption;

                if (descriptor.Schedule is CountryCodeList stringList)
                {
                    strings = stringList.Value;
                }
                else if (descriptor.Schedule is LongListPayload longList)
                {
                    longs = longList.Values;
                }
            }
            else
            {
                // If the attribute is neither Long nor String, both lists stay null. Nothing is
                // loaded, and selectionKind keeps whatever value it had before.
                if (attribute.Type == ExtraFieldKind.Long)
                {
                    longs = Array.Empty<long>();
                }
                else if (attribute.Type == ExtraFieldKind.String)
                {
                    strings = Array.Empty<string>();
                }

                ValueComboBox.SelectedItem = IncludeOption;
            }

            ValueSelector.IsReadOnly = this.isReadOnly;

            // Groups are matched by attribute name. If no group has that name, namedGroups is null
            // and so is valueGroup.
            var namedGroups = optionSource.GetExtras()
                .FirstOrDefault(group => group.GetName() == attribute.DetectorInfoId);
            // If no pair has the definition's key, FirstOrDefault returns a default KeyValuePair,
            // whose Value is null.
            EnumeratedValueGroup? valueGroup = namedGroups?.GetValueGroups()
                .FirstOrDefault(pair => pair.Key == definition.Identifier).Value;

            if (strings is not null)
            {
                selectionKind = SelectionKind.Strings;
                ValueSelector.LoadStringSelection(new EditorBinding(definition, valueGroup), strings,
                    () => this.notifier.NotifyChanged());
            }
            else if (longs is not null)
            {
                selectionKind = SelectionKind.Longs;
                ValueSelector.LoadLongSelection(new EditorBinding(definition, valueGroup), longs,
                    () => this.notifier.NotifyChanged());
            }

            // In read-only mode the polarity cannot be changed, and the selector is also set
            // read-only above.
            ValueComboBox.IsEnabled = !this.isReadOnly;
        }

        /// <summary>
        /// An event delegate that shows that the selection has changed.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="eventArgs">The event arguments.</param>
        private void OnValueComboBoxSelectionChanged(object sender, SelectionChangedEventArgs eventArgs)
        {
            // This fires for selections made in code as well, including the ones made in Bind.
            notifier.NotifyChanged();
        }

        /// <summary>
        /// Fulfills an optional interface.
        /// </summary>
        EditorMetadata? ICriteriaNode.GetProvider()
        {
            // Returning null means this editor keeps no extra state beyond the value that
            // BuildValue returns.
            return null;
        }

        /// <summary>
        /// Builds the criterion from the user selection.
        /// </summary>
        public (ConditionComponentMsgPack?, ImmutableList<ValidationMessage>) GetSnapshot()
        {
            // Before Bind has run, descriptor and attribute are null, so the view reports an error
            // instead of building a criterion.
            if (descriptor is null || ValueComboBox.SelectedItem is null || attribute is null)
                return (null, ImmutableList<ValidationMessage>.Empty.Add(new ValidationMessage("Internal validation error")));

            // The comparison is by reference. Any selected item other than IncludeOption produces
            // an inverted criterion.
            var flags = ValueComboBox.SelectedItem == IncludeOption ? ConditionComponentFieldOperatorFlags.None : ConditionComponentFieldOperatorFlags.Invert;

            if (selectionKind == SelectionKind.Strings)
            {
                var strings = ValueSelector.GetSelectedStrings();
                // The result is always a List descriptor, even when the bound descriptor was of
                // another kind.
                return (new ServiceConfigRecord(attribute.DetectorInfoId, attribute.Identifier, CombineMode.List,
                    new CountryCodeList(strings), flags, null), ImmutableList<ValidationMessage>.Empty);
            }

            // Every selectionKind other than Strings reaches this path.
            var longs = ValueSelector.GetSelectedLongs();
            return (new ServiceConfigRecord(attribute.DetectorInfoId, attribute.Identifier, CombineMode.List,
                new LongListPayload(longs), flags, null), ImmutableList<ValidationMessage>.Empty);
        }

        /// <summary>
        /// An option shown in the combobox.
        /// </summary>
        private sealed class DisplayItem
        {
            private readonly string displayName;

            public DisplayItem(string displayName)
            {
                this.displayName = displayName;
            }

            public string DisplayName
            {
                get
                {
                    return displayName;
                }
            }

            public override string ToString()
            {
                // The ComboBox shows items through ToString, so this is the text the user sees.
                return DisplayName;
            }
        }
    }
}
