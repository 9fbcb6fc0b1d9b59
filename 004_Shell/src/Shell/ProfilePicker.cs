/*
 * Shows a combo box for choosing one category from a menu model's extras and reports the choice as
 * a condition component. BindCatalog must run first: it stores the model, notifier and server id,
 * then refills the list with a shared placeholder followed by one entry per extra, sorted by shown
 * text. SelectProfile records a current condition and selects the entry whose value equals its
 * name. Each selection change calls the notifier, and GetSnapshot turns the selected entry into a
 * condition or returns one validation message.
 */
using System;
using System.Collections.Immutable;
using System.Linq;
using System.Windows.Controls;
using Obvilin.Service.Shared;

namespace Shell
{
    /// <summary>
    /// Interaction logic for ProfilePicker.xaml
    /// </summary>
    public sealed partial class ProfilePicker : UserControl, ICriteriaNode
    {
        private FilterMenuModel? optionSource;
        private bool isDisabled;
        private Guid serverId;
        private IChangeNotifier changeNotifier;
        private bool refreshNeeded;
        private EmptyCondition? currentProfile;

        public ProfilePicker()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Clearing first means a repeated call replaces the list instead of appending to it; the
        /// disabled flag both greys out the box and skips the drag setup.
        /// </summary>
        public void BindCatalog(FilterMenuModel service, DetectorNameResolver styleSet, IChangeNotifier logsContentTagger, bool disabled, Guid serverId)
        {
            this.isDisabled = disabled;
            this.optionSource = service;
            this.serverId = serverId;
            this.changeNotifier = logsContentTagger;
            this.profileComboBox.Items.Clear();
            // The placeholder is one static instance shared by every picker, and it always sits at
            // index zero.
            this.profileComboBox.Items.Add(PickerItem.GetPlaceholder());
            // Ordering happens after the resolver has produced display text, so the list follows
            // what the user sees rather than the raw names.
            foreach (PickerItem category in
                from category in service.GetExtras()
                select new PickerItem(category, styleSet.ResolveDetectorName(StringTable.Lookup(-274380560), category.GetName())) into cat
                orderby cat.DisplayName
                select cat)
            {
                this.profileComboBox.Items.Add(category);
            }

            if (this.isDisabled)
            {
                this.profileComboBox.IsEnabled = false;
            }

            if (!disabled)
            {
                // The lambda reads the field each time it runs, so it sees the current value of
                // isDisabled rather than the one at bind time.
                BindingHelper.EnableDrag(this.owner, () => (this.isDisabled is false), null, this.serverId, this.optionSource);
            }
        }

        public void SelectProfile(EmptyCondition category)
        {
            this.currentProfile = category;
            // When no entry matches, FirstOrDefault gives null and the selection is cleared; an
            // empty name matches the placeholder.
            this.profileComboBox.SelectedItem = this.profileComboBox.Items.OfType<PickerItem>().FirstOrDefault(item => item.MatchesName(this.currentProfile.Name));
        }

        private void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Fires for every change, including ones caused by SelectProfile or by clearing the
            // items.
            this.changeNotifier.NotifyChanged();
        }
        
        public void MarkRefreshNeeded()
        {
            this.refreshNeeded = true;
        }

        EditorMetadata? ICriteriaNode.GetProvider()
        {
            return null;
        }

        public (ConditionComponentMsgPack?, ImmutableList<ValidationMessage>) GetSnapshot()
        {
            // Missing binding or a missing SelectProfile call is reported before the selection is
            // looked at.
            if (this.optionSource is null || this.currentProfile is null)
            {
                return (null, ImmutableList<ValidationMessage>.Empty.Add(new ValidationMessage(StringTable.Lookup(-274398629))));
            }

            if (this.profileComboBox.SelectedItem is PickerItem item)
            {
                // A selected placeholder still passes here and yields a condition with an empty
                // name and no messages.
                return (item.ToProfile(), ImmutableList<ValidationMessage>.Empty);
            }

            return (null, ImmutableList<ValidationMessage>.Empty.Add(new ValidationMessage(StringTable.Lookup(-274394630))));
        }
        
        /// <summary>
        /// Pairs a category's name, used for matching and output, with the text the combo box shows
        /// through ToString.
        /// </summary>
        private sealed class PickerItem
        {
            private readonly bool isPlaceholder;
            private readonly String name;
            private readonly String value;
            private readonly String displayName;
            private PickerItem(bool isPlaceholder)
            {
                this.isPlaceholder = true;
                this.name = StringTable.Lookup(-274394679);
                this.value = String.Empty;
                this.displayName = this.name;
            }
            public PickerItem(NamedValueGroups category, String? description)
            {
                this.isPlaceholder = false;
                this.name = category.GetName();
                this.value = category.GetName();
                // When the resolver returns null, the shown text is a looked-up prefix followed by
                // the raw name.
                this.displayName = description ?? $"{StringTable.Lookup(-274379132)}{this.name}";
            }
            private static readonly PickerItem placeholderItem = new PickerItem(false);
            public override String ToString()
            {
                return this.DisplayName;
            }
            public static PickerItem GetPlaceholder()
            {
                return placeholderItem;
            }
            public String DisplayName
            {
                get
                {
                    return this.displayName;
                }
            }
            public EmptyCondition ToProfile()
            {
                if (this.isPlaceholder)
                {
                    // The empty name mirrors MatchesName, so a condition taken from the
                    // placeholder selects it again.
                    return new EmptyCondition(String.Empty);
                }
                else
                {
                    return new EmptyCondition(this.value);
                }
            }
            public bool MatchesName(String category)
            {
                if (this.isPlaceholder)
                {
                    // For example, SelectProfile with a condition named "" selects the
                    // placeholder, and any other name is compared with the entry's value.
                    return category == String.Empty;
                }
                else
                {
                    return this.value == category;
                }
            }
        }
    }
}
