/*
 * Edits one condition component through a combo box whose two options stand for the Invert flag
 * being set or clear. Load stores the context, the existing record, a change notifier and a
 * completed flag, then selects the option matching the record's flags and locks the box once
 * execution is complete. Each selection change is passed to the notifier. GetSnapshot turns the
 * current selection into a new record, or into validation messages when something is missing.
 * Every snapshot publishes its messages into a shared current value, which GetItemsAsync returns.
 */
using System;
using System.Collections.Immutable;
using System.Windows.Controls;
using Obvilin.Console.Windows.SharedResources;
using Obvilin.Service.Shared;

namespace Shell
{
    public sealed partial class LicenseModeSelector
        : UserControl, ICriteriaNode, EditorMetadata
    {
        private ConditionContext? settings;
        private bool _isExecuteComplete;
        private ServiceConfigRecord? interactionQuantum;
        private IChangeNotifier? _notifier;
        /// <summary>
        /// Holds the latest validation messages; it starts empty and only GetSnapshot changes it.
        /// </summary>
        private readonly MutableCurrentValue<ImmutableList<ValidationMessage>> _selectedOption =
            new MutableCurrentValue<ImmutableList<ValidationMessage>>(ImmutableList<ValidationMessage>.Empty, null);

        public LicenseModeSelector()
        {
            InitializeComponent();
            // The clipboard option is added first and the file option second.
            this.modeComboBox.Items.Add(FromClipboardOption);
            this.modeComboBox.Items.Add(FromFileOption);
        }

        private static readonly ModeItem FromClipboardOption = new ModeItem("");
        private static readonly ModeItem FromFileOption = new ModeItem("");

        public void Load(ConditionContext settings, ServiceConfigRecord interactionQuantum, IChangeNotifier notifier, bool isExecuteComplete)
        {
            this.settings = settings;
            this.interactionQuantum = interactionQuantum;
            this._notifier = notifier;
            this._isExecuteComplete = isExecuteComplete;

            // Invert counts as set only when every bit of ConditionComponentFieldOperatorFlags.Invert is present in
            // Policy.
            var isInvert = (interactionQuantum.Policy & ConditionComponentFieldOperatorFlags.Invert) == ConditionComponentFieldOperatorFlags.Invert;

            // CombineMode.Equal is the only accepted mode; any other value throws, and the combo
            // box is then left without a selection.
            switch (interactionQuantum.Settings)
            {
                case CombineMode.Equal:
                    // A set Invert flag selects the clipboard option; a clear flag selects the
                    // file option.
                    this.modeComboBox.SelectedItem = isInvert ? FromClipboardOption : FromFileOption;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
            // Once execution is complete, the mode can no longer be changed.
            this.modeComboBox.IsEnabled = !this._isExecuteComplete;
        }

        private void Src_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Relies on Load having run first; Load assigns the notifier before it sets the
            // selection.
            this._notifier!.NotifyChanged();
        }

        public (ConditionComponentMsgPack?, ImmutableList<ValidationMessage>) GetSnapshot()
        {
            // Before Load, or with no selection, no record is built and a mode-required message is
            // published and returned.
            if (this.interactionQuantum is null || this.modeComboBox.SelectedItem is null || this.settings is null)
            {
                var messages = ImmutableList<ValidationMessage>.Empty.Add(new ValidationMessage(Lang.FileSelectionModeRequired));
                this._selectedOption.Update(messages);
                return (null, messages);
            }

            // Options are matched by reference against the two static instances, because ModeItem
            // does not override equality.
            if (this.modeComboBox.SelectedItem is ModeItem selectedOption && (
                selectedOption == FromFileOption ||
                selectedOption == FromClipboardOption))
            {
                this._selectedOption.Update(ImmutableList<ValidationMessage>.Empty);

                var isInvert = selectedOption == FromClipboardOption;
                // Only the flag depends on the selection, so the file option gives None and the
                // clipboard option gives Invert. The ids come from the loaded context, and the
                // mode and the true literal are fixed.
                var outputSettings = new ServiceConfigRecord(
                    this.settings.DetectorInfoId,
                    this.settings.Identifier,
                    CombineMode.Equal,
                    new BoolLiteral(true),
                    isInvert ? ConditionComponentFieldOperatorFlags.Invert : ConditionComponentFieldOperatorFlags.None,
                    null);
                return (outputSettings, ImmutableList<ValidationMessage>.Empty);
            }
            else
            {
                // A selected object that is neither option yields a different message and no
                // record.
                var messages = ImmutableList<ValidationMessage>.Empty.Add(new ValidationMessage(Lang.ObjectMoveMessagePlaceholder));
                this._selectedOption.Update(messages);
                return (null, messages);
            }
        }

        public ICurrentValue<ImmutableList<ValidationMessage>> GetItemsAsync()
        {
            return this._selectedOption.CurrentValue;
        }

        /// <summary>
        /// The control acts as its own metadata provider.
        /// </summary>
        EditorMetadata? ICriteriaNode.GetProvider()
        {
            return this;
        }

        private sealed class ModeItem
        {
            private readonly string displayName;

            public ModeItem(string displayName)
            {
                this.displayName = displayName;
            }

            public string DisplayName => this.displayName;
            /// <summary>
            /// The combo box shows each option through ToString, which returns the display name.
            /// </summary>
            public override string ToString() => this.DisplayName;
        }
    }
}
