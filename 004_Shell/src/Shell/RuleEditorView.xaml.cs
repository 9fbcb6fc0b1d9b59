using ActiproSoftware.Windows.Controls.Editors;
using ActiproSoftware.Windows.Controls.Grids;
using MessagePack;
using ReactiveUI;
using Obvilin.Console.Windows.Controls;
using Obvilin.Service.Shared;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using Obvilin.Core.Common;

namespace Shell
{
    // This class provides code-behind bindings for the view.
    public sealed partial class RuleEditorView : global::RuleEditorViewBase, ICriteriaView
    {
        public static readonly DependencyProperty IsSavedRuleAndHasChangesProperty = DependencyProperty.Register(
            nameof(IsSavedRuleAndHasChanges), typeof(bool), typeof(RuleEditorView), new UIPropertyMetadata(default(bool))
        );

        private static readonly string DaySingular = EscapeFormat(StringTable.Lookup(-274371695));
        private static readonly string DayPlural = EscapeFormat(StringTable.Lookup(-274384932));
        private static readonly string HourSingular = EscapeFormat(StringTable.Lookup(-274404913));
        private static readonly string HourPlural = EscapeFormat(StringTable.Lookup(-274404925));
        private static readonly string MinuteSingular = EscapeFormat(StringTable.Lookup(-274404890));
        private static readonly string MinutePlural = EscapeFormat(StringTable.Lookup(-274404876));
        private static readonly string UnitSeparator = EscapeFormat(StringTable.Lookup(-274345712));

        public bool IsSavedRuleAndHasChanges
        {
            get => (bool)GetValue(IsSavedRuleAndHasChangesProperty);
            set => SetValue(IsSavedRuleAndHasChangesProperty, value);
        }

        private TrackingHandle? trackingHandle;
        private Action teardownAction = () => { };
        private List<Action>? ItemEditActions = null;
        /// <summary>
        /// Save starts disabled until a rule with detector info is shown.
        /// </summary>
        private readonly SerialCurrentValue<bool> SaveEnabled = new SerialCurrentValue<bool>(false, null);

        public RuleEditorView()
        {
            InitializeComponent();
            Host.Attach(RootPanel, null, false);

            this.WhenActivated(
                this.HandleActivation
            );
        }

        public Action LoadEditorAction => () => LoadEditor();

        private void LoadEditor()
        {
            // Releasing first ensures that at most one tracking handle is alive.
            ReleaseTracking();
            trackingHandle = Host.TrackItem(StringTable.Lookup(-274428082), default(TrackingKind), null);
        }

        private void ReleaseTracking()
        {
            TrackingHandle? handle = trackingHandle;
            if (handle != null)
            {
                handle.Dispose();
                trackingHandle = null;
            }
        }

        internal void SetTeardownAction(Action action)
        {
            teardownAction = action;
        }

        public void TearDown()
        {
            Host.TearDown();
            // The teardown action runs once and is then replaced with a no-op, so a repeated
            // TearDown does not run it again.
            teardownAction();
            teardownAction = () => { };
        }

        private void HandleActivation(CompositeDisposable disposables)
        {
            DataService.GetChanges().Subscribe(_ => UpdateIsSavedRuleAndHasChanges()).DisposeWith(disposables);

            // Filling the form sets several controls in a row. The throttle folds that burst into
            // a single recompute. ObserveOn keeps the recompute on the UI thread, because it reads
            // the controls.
            this.WhenAnyValue(
                    x => x.RuleNameTextBox.Text,
                    x => x.EnabledCheckBox.IsChecked,
                    x => x.PriorityEditBox.Value,
                    x => x.EndTimeEditBox.Value,
                    x => x.StartTimeEditBox.Value,
                    x => x.ModeComboBox.SelectedItem)
                .Throttle(TimeSpan.FromMilliseconds(5))
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(_ => UpdateIsSavedRuleAndHasChanges())
                .DisposeWith(disposables);

            RuleTree.ItemAdapter = new BlipTreeDropHandler(MoveRuleGroup, MoveRule);

            SaveEnabled.Subscribe(enabled => SaveButton.IsEnabled = enabled).DisposeWith(disposables);

            // Assigning a new Disposable disposes the previous one, so only the current root's
            // counter can release tracking. A null root keeps the earlier subscription.
            SerialDisposable rootSubscription = new SerialDisposable();
            this.WhenAnyValue(x => x.ViewModel.RootModel).Subscribe(
                root =>
                {
                    if (root != null)
                    {
                        rootSubscription.Disposable = root.GetCounter()
                            .ObserveOn(RxApp.MainThreadScheduler)
                            .Subscribe(_ => ReleaseTracking());
                    }
                }
            );
            rootSubscription.DisposeWith(disposables);

            this.WhenAnyValue(x => x.ViewModel)
                .Where(viewModel => viewModel != null)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(viewModel => BindViewModel(viewModel, disposables))
                .DisposeWith(disposables);

            this.OneWayBind(ViewModel, vm => vm.IsReadOnly, v => v.RuleNameTextBox.IsReadOnly).DisposeWith(disposables);
            this.OneWayBind(ViewModel, vm => vm.IsReadOnly, v => v.EnabledCheckBox.IsEnabled, readOnly => !readOnly).DisposeWith(disposables);
            this.OneWayBind(ViewModel, vm => vm.IsReadOnly, v => v.SharedCheckBox.IsEnabled, readOnly => !readOnly).DisposeWith(disposables);
            this.OneWayBind(ViewModel, vm => vm.IsReadOnly, v => v.PriorityEditBox.IsReadOnly).DisposeWith(disposables);
            this.OneWayBind(ViewModel, vm => vm.IsReadOnly, v => v.EndTimeEditBox.IsReadOnly).DisposeWith(disposables);
            this.OneWayBind(ViewModel, vm => vm.IsReadOnly, v => v.StartTimeEditBox.IsReadOnly).DisposeWith(disposables);
            this.OneWayBind(ViewModel, vm => vm.IsReadOnly, v => v.ModeComboBox.IsEnabled, readOnly => !readOnly).DisposeWith(disposables);
            this.OneWayBind(ViewModel, vm => vm.IsReadOnly, v => v.DataService.IsReadOnly).DisposeWith(disposables);
            this.OneWayBind(ViewModel, vm => vm.IsReadOnly, v => v.ReadOnlyPanel.Visibility,
                readOnly => readOnly ? Visibility.Collapsed : Visibility.Visible).DisposeWith(disposables);
            this.OneWayBind(ViewModel, vm => vm.IsReadOnly, v => v.EmptyStateGrid.Visibility,
                readOnly => readOnly ? Visibility.Collapsed : Visibility.Visible).DisposeWith(disposables);
            this.OneWayBind(ViewModel, vm => vm.SeesSharedBlocksControls, v => v.SharedCheckBox.Visibility,
                sees => sees ? Visibility.Visible : Visibility.Collapsed).DisposeWith(disposables);

            // Only a null, rule or group selection gets through. Any other node type leaves the
            // editor as it was. DistinctUntilChanged stops a repeated identical triple from
            // refilling the form and overwriting edits.
            this.WhenAnyValue(x => x.ViewModel, x => x.RuleTree.SelectedItem, x => x.ViewModel.CurrentCreatingRuleModel)
                .Where(selection => (selection.Item2 == null || selection.Item2 is BlipItemNode || selection.Item2 is FontTheme) && selection.Item1 != null)
                .Select(selection => (selection.Item1, selection.Item2, selection.Item3))
                .DistinctUntilChanged()
                .ObserveOnDispatcher()
                .Subscribe(ShowSelection)
                .DisposeWith(disposables);
        }

        private void BindViewModel(RuleEditorViewModel viewModel, CompositeDisposable disposables)
        {
            viewModel.ItemSaverAction = SaveItem;
            viewModel.SwapGroups = SwapGroups;
            viewModel.SwapItems = SwapItems;

            RuleTree.RootItem = viewModel.RootModel;

            this.WhenAnyValue(x => x.ViewModel.CurrentCreatingRuleModel, x => x.IsSavedRuleAndHasChanges)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(UpdateEditingState)
                .DisposeWith(disposables);

            // Hidden, rather than Collapsed, keeps the button row's layout stable as buttons swap
            // between creating and editing.
            this.OneWayBind(viewModel, vm => vm.CurrentCreatingRuleModel, v => v.ApplyButton.Visibility,
                rule => rule == null ? Visibility.Visible : Visibility.Hidden).DisposeWith(disposables);
            this.OneWayBind(viewModel, vm => vm.CurrentCreatingRuleModel, v => v.DeleteRuleButton.Visibility,
                rule => rule == null ? Visibility.Visible : Visibility.Hidden).DisposeWith(disposables);
            this.OneWayBind(viewModel, vm => vm.CurrentCreatingRuleModel, v => v.CancelButton.Visibility,
                rule => rule == null ? Visibility.Hidden : Visibility.Visible).DisposeWith(disposables);

            this.BindCommand(viewModel, vm => vm.CreateItemCommand, v => v.CreateItemButton).DisposeWith(disposables);
            this.BindCommand(viewModel, vm => vm.SaveItemCommand, v => v.SaveButton).DisposeWith(disposables);
        }

        private void UpdateEditingState((SyncRule? creatingRule, bool hasChanges) state)
        {
            // Editing means either a rule is being created or a saved rule has unsaved changes.
            // Disabling the creation panel then blocks tree selection and moves, which would
            // otherwise replace the form and drop those edits.
            bool isEditing = state.creatingRule != null | state.hasChanges;
            CreationPanel.IsEnabled = !isEditing;
            DetailsBorder.Visibility = isEditing ? Visibility.Visible : Visibility.Collapsed;
        }

        private void ShowSelection((RuleEditorViewModel viewModel, object? selectedItem, SyncRule? creatingRule) selection)
        {
            (RuleEditorViewModel viewModel, object? selectedItem, SyncRule? creatingRule) = selection;

            // A rule under creation takes precedence over whatever is selected in the tree.
            SyncRule? rule = creatingRule ?? (selectedItem as BlipItemNode)?.Rule;

            List<Action> customControlLoaders = new List<Action>();

            bool useReadOnly = ViewModel.IsReadOnly;

            if (rule != null)
            {
                PlaceholderLabel.Visibility = Visibility.Collapsed;
                GroupHeaderPanel.Visibility = Visibility.Collapsed;
                ReadOnlyLabel.Visibility = Visibility.Collapsed;

                RuleEditPanel.Visibility = Visibility.Visible;

                RuleNameTextBox.Text = rule.Name;

                FontTheme? group = null;
                // The group line appears only for a new rule. Its group comes from
                // CreateItemGroupScope, which tracks the tree selection.
                if (creatingRule != null)
                    group = ViewModel.CreateItemGroupScope.Value;

                if (group != null)
                {
                    GroupNamePanel.Visibility = Visibility.Visible;
                    GroupInfoRun.Text = group.Label;
                    GroupInfoRun.FontStyle = group.FontStyle;
                    UpdateIsSavedRuleAndHasChanges();
                }
                else
                {
                    GroupNamePanel.Visibility = Visibility.Collapsed;
                }

                var detectorInfo = viewModel.CurrentDetectorInfo.Value;
                if (detectorInfo.HasValue)
                {
                    // DataService always receives a root group with the default header. A bare
                    // condition, or a group with a different header, is wrapped in one.
                    ProofChain? criteria = rule.GetCondition() as ProofChain;
                    if (criteria == null || criteria.Header != default(CombineKind))
                        criteria = new ProofChain(default(CombineKind), new ConditionComponentMsgPack[] { rule.GetCondition() });

                    Action loadCriteria = () => DataService.LoadCriteria(
                        criteria,
                        detectorInfo.Value.Item1,
                        detectorInfo.Value.Item2,
                        viewModel.TranslationUtilities,
                        viewModel.ServerTimeZoneID.Value ?? string.Empty
                    );

                    // Each loader runs once now and is also stored in ItemEditActions, so Revert
                    // can replay it. Criteria load before the form fields.
                    loadCriteria();
                    customControlLoaders.Add(loadCriteria);

                    // Save availability follows the criteria editor's state. Without detector
                    // info, Save stays disabled.
                    SaveEnabled.Succeed(DataService.EmptyStateStream());
                }
                else
                {
                    SaveEnabled.Succeed(false);
                }

                Action fillForm = () => FillForm(rule);
                fillForm();
                customControlLoaders.Add(fillForm);

                ItemEditActions = customControlLoaders;
                return;
            }

            RuleEditPanel.Visibility = Visibility.Collapsed;

            if (useReadOnly)
            {
                ReadOnlyLabel.Visibility = Visibility.Visible;
                PlaceholderLabel.Visibility = Visibility.Collapsed;
                GroupHeaderPanel.Visibility = Visibility.Collapsed;
            }
            else
            {
                ReadOnlyLabel.Visibility = Visibility.Collapsed;

                if (selectedItem is FontTheme selectedGroup)
                {
                    PlaceholderLabel.Visibility = Visibility.Collapsed;
                    GroupHeaderPanel.Visibility = Visibility.Visible;

                    GroupHeaderRun.Text = selectedGroup.Label;
                    GroupHeaderRun.FontStyle = selectedGroup.FontStyle;

                    // Only a group with no entries can be deleted. The label explaining this
                    // appears otherwise.
                    SharedLabel.Visibility = !selectedGroup.HasNoEntries() ? Visibility.Visible : Visibility.Collapsed;
                    DeleteGroupButton.IsEnabled = selectedGroup.HasNoEntries();
                    RenameGroupButton.IsEnabled = selectedGroup.IsValid();

                    GroupButtonsPanel.Visibility = Visibility.Visible;
                }
                else
                {
                    PlaceholderLabel.Visibility = Visibility.Visible;
                    GroupHeaderPanel.Visibility = Visibility.Collapsed;
                }
            }

            // With no rule shown there is nothing to save or revert, so Save is disabled and the
            // revert actions are dropped.
            SaveEnabled.Succeed(false);
            ItemEditActions = null;
            UpdateIsSavedRuleAndHasChanges();
        }

        private void FillForm(SyncRule rule)
        {
            NewRuleLabel.Visibility = rule.IsDefaultId() ? Visibility.Visible : Visibility.Collapsed;
            PriorityEditBox.Value = (short)rule.GetMaxCount();
            StartTimeEditBox.Value = rule.GetRangeWindow();
            EndTimeEditBox.Value = rule.GetBlockWindow();
            EnabledCheckBox.IsChecked = rule.Enabled;
            SharedCheckBox.IsChecked = rule.IsAllowShare();
            RuleNameTextBox.Text = rule.Name;

            // The options are rebuilt on every fill. If none matches the rule's mode, SelectedItem
            // ends up null, and SaveItem then sends nothing.
            ModeComboBox.Items.Clear();
            ModeComboBox.Items.Add(RuleModeOption.FirstOption());
            ModeComboBox.Items.Add(RuleModeOption.SecondOption());
            ModeComboBox.SelectedItem = ModeComboBox.Items.OfType<RuleModeOption>()
                .FirstOrDefault(option => option.Value == rule.GetResetOnSuccessMode());

            UpdateIsSavedRuleAndHasChanges();
        }

        private void SaveItem()
        {
            SyncRule? currentItem =
                ViewModel.CurrentCreatingRuleModel ??
                (RuleTree.SelectedItem as BlipItemNode)?.Rule;

            // If there is no rule, condition, mode or group, nothing is sent and no message is
            // shown.
            if (currentItem is not null)
            {
                ConditionComponentMsgPack? condition = DataService.GetCurrentNode();
                if (condition is not null)
                {
                    if (ModeComboBox.SelectedItem is RuleModeOption mode)
                    {
                        var selectedGroup = ViewModel.CreateItemGroupScope.Value;
                        if (selectedGroup is not null)
                        {
                            // A rule with the default id is new and gets a fresh Guid. Existing
                            // rules keep their id.
                            Guid itemId = currentItem.IsDefaultId() ? Guid.NewGuid() : currentItem.GetRuleId();

                            string name = RuleNameTextBox.Text;

                            BlipSetRuleMessageToService blipSetRuleMessage = new BlipSetRuleMessageToService(
                                itemId,
                                name,
                                EnabledCheckBox.IsChecked.GetValueOrDefault(),
                                (int)StartTimeEditBox.Value!.Value.TotalMinutes,
                                PriorityEditBox.Value ?? 1,
                                (int)EndTimeEditBox.Value!.Value.TotalMinutes,
                                condition,
                                mode.Value,
                                selectedGroup.Owner.RuleGroupID,
                                currentItem.OrderInGroup,
                                !(SharedCheckBox.IsChecked ?? true)
                            );

                            ViewModel.SetRule(blipSetRuleMessage);

                            // Clearing the creation model after saving a new rule hides Cancel and
                            // re-enables the tree.
                            if (currentItem.IsDefaultId())
                                ViewModel.CurrentCreatingRuleModel = null;
                        }
                    }
                }
            }
        }

        private void UpdateIsSavedRuleAndHasChanges()
        {
            // Only a saved rule selected in the tree can report changes. A rule under creation
            // always reports false.
            if (RuleTree.SelectedItem is BlipItemNode treeItem && !treeItem.Rule.IsDefaultId())
            {
                IsSavedRuleAndHasChanges = HasChanges(treeItem.Rule);
                return;
            }

            IsSavedRuleAndHasChanges = false;
        }

        /// <summary>
        /// A rule counts as unchanged only when every field matches and the serialized conditions
        /// are byte-identical. A null current condition always counts as a change.
        /// </summary>
        private bool HasChanges(SyncRule rule)
        {
            if (rule.Name != RuleNameTextBox.Text)
                return true;

            if (rule.Enabled != EnabledCheckBox.IsChecked.GetValueOrDefault())
                return true;

            RuleModeOption? mode = ModeComboBox.SelectedItem as RuleModeOption;
            // When no mode is selected, -1 stands in for it, so any stored mode other than -1
            // reports a change.
            if (rule.GetResetOnSuccessMode() != (mode != null ? mode.Value : -1))
                return true;

            // The stored count is cast to short the same way FillForm does, so both sides are
            // truncated identically before comparing.
            short maxCount = (short)rule.GetMaxCount();
            if (maxCount != PriorityEditBox.Value)
                return true;

            if (rule.GetRangeWindow() != StartTimeEditBox.Value)
                return true;

            if (rule.GetBlockWindow() != EndTimeEditBox.Value)
                return true;

            ConditionComponentMsgPack savedCondition = rule.GetCondition();
            byte[] savedBytes = MessagePackSerializer.Serialize(savedCondition);

            ConditionComponentMsgPack? currentCondition = DataService.GetCurrentNode();
            if (currentCondition != null)
            {
                byte[] currentBytes = MessagePackSerializer.Serialize(currentCondition);
                savedCondition.DumpObjectToString();
                currentCondition.DumpObjectToString();
                if (CollectionHelper.SequenceEquals(savedBytes, currentBytes))
                    return false;
            }

            return true;
        }

        private void OnStartTimeEditBoxValueChanged(object? sender, EventArgs e)
        {
            UpdateTimeFormat(StartTimeEditBox);
        }

        private void OnEndTimeEditBoxValueChanged(object? sender, EventArgs e)
        {
            UpdateTimeFormat(EndTimeEditBox);
        }

        private static string EscapeFormat(string text)
        {
            // Each character gets its own backslash, so the resulting format string shows every
            // character literally. The output is always twice the input length, which is why the
            // builder starts at that capacity; for example "ab" becomes \a\b.
            StringBuilder builder = new StringBuilder(text.Length * 2);
            foreach (char character in text)
            {
                builder.Append('\\');
                builder.Append(character);
            }

            return builder.ToString();
        }

        /// <summary>
        /// The format alternates table text with escaped unit words, joined by UnitSeparator. A
        /// unit is singular only when its component is exactly 1. For example, 1 day 2 hours 1
        /// minute picks DaySingular, HourPlural and MinuteSingular. Hours range 0–23 and minutes
        /// 0–59, because these are TimeSpan components rather than totals. An empty box leaves the
        /// previous format in place.
        /// </summary>
        private void UpdateTimeFormat(TimeSpanEditBox editBox)
        {
            TimeSpan? value = editBox.Value;
            if (value.HasValue)
            {
                TimeSpan time = value.GetValueOrDefault();
                int days = time.Days;
                int hours = time.Hours;
                int minutes = time.Minutes;

                string format = StringTable.Lookup(-274391409);
                format += UnitSeparator;
                format += days == 1 ? DaySingular : DayPlural;
                format += UnitSeparator;
                format += StringTable.Lookup(-274429122);
                format += UnitSeparator;
                format += hours == 1 ? HourSingular : HourPlural;
                format += UnitSeparator;
                format += StringTable.Lookup(-274369374);
                format += UnitSeparator;
                format += minutes == 1 ? MinuteSingular : MinutePlural;
                editBox.Format = format;
            }
        }

        private void OnPriorityEditBoxValueChanged(object? sender, EventArgs e)
        {
            short? value = PriorityEditBox.Value;
            if (value.HasValue)
            {
                // A count of exactly 1 disables the start time box. An empty value leaves both the
                // format and the enabled state unchanged.
                if (value.GetValueOrDefault() == 1)
                {
                    PriorityEditBox.Format = StringTable.Lookup(-274429146);
                    StartTimeEditBox.IsEnabled = false;
                    return;
                }

                PriorityEditBox.Format = StringTable.Lookup(-274429110);
                StartTimeEditBox.IsEnabled = true;
            }
        }

        private void OnApplyButtonClick(object sender, RoutedEventArgs e)
        {
            // Revert replays the stored loaders in order, reloading the form and criteria from the
            // rule.
            List<Action>? actions = ItemEditActions;
            if (actions != null)
            {
                foreach (Action action in actions)
                    action();
            }
        }

        private void OnCancelButtonClick(object sender, RoutedEventArgs e)
        {
            // Cancel clears both the tree selection and the new-rule model, so ShowSelection falls
            // back to the placeholder.
            RuleTree.SelectedItem = null;
            ViewModel.CurrentCreatingRuleModel = null;
        }

        private void OnDeleteRuleButtonClick(object sender, RoutedEventArgs e)
        {
            if (RuleTree.SelectedItem is BlipItemNode treeItem)
            {
                SyncRule rule = treeItem.Rule;
                // Deletion proceeds only when the dialog returns OK.
                if (MessageBoxHelper.Confirm(Window.GetWindow(this),
                        StringTable.Lookup(-274429076) + rule.Name + StringTable.Lookup(-274358661),
                        StringTable.Lookup(-274429051),
                        StringTable.Lookup(-274428998),
                        StringTable.Lookup(-274413991)) == MessageBoxResult.OK && rule != null)
                {
                    BlipDeleteRuleMessageToService deleteMessage = new BlipDeleteRuleMessageToService(rule.GetRuleId());
                    // Selection is cleared before the delete so the editor stops showing a rule
                    // that is being removed.
                    RuleTree.SelectedItem = null;
                    ViewModel.DeleteRule(deleteMessage);
                }
            }
        }

        private void OnRuleTreeSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            object? selectedItem = RuleTree.SelectedItem;
            bool canMoveUp = false;
            bool canMoveDown = false;

            // The target group for new rules follows the selection: the group itself, a rule's
            // parent group, or null.
            if (selectedItem == null)
            {
                ViewModel.CreateItemGroupScope.Update(null);
            }
            else if (selectedItem is FontTheme group)
            {
                // Each query takes a fresh navigator because GoTo calls move the navigator they
                // are called on.
                canMoveUp = RuleTree.GetItemNavigator(group).GoToPreviousSibling();
                canMoveDown = RuleTree.GetItemNavigator(group).GoToNextSibling();
                ViewModel.CreateItemGroupScope.Update(group);
            }
            else if (selectedItem is BlipItemNode treeItem)
            {
                canMoveUp = RuleTree.GetItemNavigator(treeItem).GoToPreviousSibling();
                canMoveDown = RuleTree.GetItemNavigator(treeItem).GoToNextSibling();

                ITreeItemNavigator navigator = RuleTree.GetItemNavigator(treeItem);
                if (navigator.GoToParent() && navigator.CurrentItem is FontTheme parentGroup)
                    ViewModel.CreateItemGroupScope.Update(parentGroup);
                else
                    ViewModel.CreateItemGroupScope.Update(null);
            }

            MoveDownButton.IsEnabled = canMoveDown;
            MoveUpButton.IsEnabled = canMoveUp;
        }

        private void OnMoveUpButtonClick(object sender, RoutedEventArgs e)
        {
            object? selectedItem = RuleTree.SelectedItem;
            if (selectedItem is FontTheme group)
            {
                ITreeItemNavigator navigator = RuleTree.GetItemNavigator(group);
                // A swap only happens with an adjacent sibling of the same kind. At the first
                // position nothing is sent.
                if (navigator.GoToPreviousSibling() && navigator.CurrentItem is FontTheme previousGroup)
                    ViewModel.SwapGroups(group.Owner.RuleGroupID, previousGroup.Owner.RuleGroupID);
            }
            else if (selectedItem is BlipItemNode treeItem)
            {
                ITreeItemNavigator navigator = RuleTree.GetItemNavigator(treeItem);
                if (navigator.GoToPreviousSibling() && navigator.CurrentItem is BlipItemNode previousItem)
                    ViewModel.SwapItems(treeItem.Rule.GetRuleId(), previousItem.Rule.GetRuleId());
            }
        }

        private void OnMoveDownButtonClick(object sender, RoutedEventArgs e)
        {
            object? selectedItem = RuleTree.SelectedItem;
            if (selectedItem is FontTheme group)
            {
                ITreeItemNavigator navigator = RuleTree.GetItemNavigator(group);
                // A swap only happens with an adjacent sibling of the same kind. At the last
                // position nothing is sent.
                if (navigator.GoToNextSibling() && navigator.CurrentItem is FontTheme nextGroup)
                    ViewModel.SwapGroups(group.Owner.RuleGroupID, nextGroup.Owner.RuleGroupID);
            }
            else if (selectedItem is BlipItemNode treeItem)
            {
                ITreeItemNavigator navigator = RuleTree.GetItemNavigator(treeItem);
                if (navigator.GoToNextSibling() && navigator.CurrentItem is BlipItemNode nextItem)
                    ViewModel.SwapItems(treeItem.Rule.GetRuleId(), nextItem.Rule.GetRuleId());
            }
        }

        private void OnAddGroupButtonClick(object sender, RoutedEventArgs e)
        {
            if (RuleTree.RootItem is BlipCounter root)
            {
                // Group names are compared case-insensitively. A blank name is an error, while a
                // duplicate is only a warning, so duplicates can still be added.
                HashSet<string> existingNames = root.GetBlips()
                    .Select(group => group.Owner.Name)
                    .ToHashSet(StringComparer.InvariantCultureIgnoreCase);

                PromptWindow.ShowPrompt(
                    new IPromptSource<string>(
                        StringTable.Lookup(-274429016),
                        StringTable.Lookup(-274428992),
                        string.Empty,
                        StringTable.Lookup(-274428935),
                        (name, validation) =>
                        {
                            if (string.IsNullOrWhiteSpace(name))
                            {
                                validation.AddError(StringTable.Lookup(-274414232));
                                return;
                            }

                            if (existingNames.Contains(name))
                                validation.AddWarning(StringTable.Lookup(-274429729));
                        },
                        text => text,
                        null),
                    AddGroup,
                    Window.GetWindow(this));
            }
        }

        private void AddGroup(Optional2<string> result)
        {
            if (result.HasNoValue())
                return;

            string name = result.GetValue();
            BlipAddRuleGroupMessageToService addGroupMessage = new BlipAddRuleGroupMessageToService(Guid.NewGuid(), name, 99999L);
            // ReactiveCommand.Execute returns a cold observable, so the empty subscription is what
            // actually runs the command.
            ViewModel.CreateGroupCommand.Execute(addGroupMessage).Subscribe(_ => { });
        }

        private void OnRenameGroupButtonClick(object sender, RoutedEventArgs e)
        {
            FontTheme? group = ViewModel.CreateItemGroupScope.Value;
            RenameGroup(group);
        }

        private void RenameGroup(FontTheme? group)
        {
            object? rootItem = RuleTree.RootItem;
            if (group != null && group.IsValid() && rootItem is BlipCounter root)
            {
                string originalName = group.Owner.Name;
                HashSet<string> otherNames = root.GetBlips()
                    .Select(item => item.Owner.Name)
                    .ToHashSet(StringComparer.InvariantCultureIgnoreCase);

                PromptWindow.ShowPrompt(
                    new IPromptSource<string>(
                        StringTable.Lookup(-274429417) + originalName,
                        StringTable.Lookup(-274429426),
                        string.Empty,
                        originalName,
                        (name, validation) =>
                        {
                            if (string.IsNullOrWhiteSpace(name))
                            {
                                validation.AddError(StringTable.Lookup(-274414232));
                                return;
                            }

                            // An exact match is rejected before the duplicate check runs. A
                            // case-only change such as "Web" to "web" passes this check and then
                            // hits the warning, because otherNames is case-insensitive and still
                            // contains the original name.
                            if (name == originalName)
                            {
                                validation.AddError(StringTable.Lookup(-274414194));
                                return;
                            }

                            if (otherNames.Contains(name))
                                validation.AddWarning(StringTable.Lookup(-274429729));
                        },
                        text => text,
                        null),
                    result =>
                    {
                        if (result.HasNoValue())
                            return;

                        BlipRenameRuleGroupMessageToService renameMessage = new BlipRenameRuleGroupMessageToService(group.Owner.RuleGroupID, result.GetValue());
                        // ReactiveCommand.Execute returns a cold observable, so the empty
                        // subscription is what actually runs the command.
                        ViewModel.RenameGroupCommand.Execute(renameMessage).Subscribe(_ => { });
                    },
                    Window.GetWindow(this));
            }
        }

        private void OnDeleteGroupButtonClick(object sender, RoutedEventArgs e)
        {
            FontTheme? group = ViewModel.CreateItemGroupScope.Value;
            if (group != null)
                ViewModel.DeleteRuleGroup(new BlipDeleteRuleGroupMessageToService(group.Owner.RuleGroupID));
        }

        private void OnRuleTreeItemDefaultActionExecuting(object? sender, TreeListBoxItemEventArgs e)
        {
            // Double-clicking a valid group renames it. Handled suppresses the tree's own default
            // action.
            if (e.Item is FontTheme group && group.IsValid())
            {
                e.Handled = true;
                RenameGroup(group);
            }
        }

        #region Tree Drag Swappers

        private void SwapItems(Guid a, Guid b)
        {
            BlipSwapRulesMessageToService moveTreeItemMessage = new BlipSwapRulesMessageToService(a, b);
            ViewModel.ReallySwapRules(moveTreeItemMessage);
        }

        private void SwapGroups(Guid a, Guid b)
        {
            BlipSwapRuleGroupsMessageToService moveTreeItemMessage = new BlipSwapRuleGroupsMessageToService(a, b);
            ViewModel.ReallySwapGroups(moveTreeItemMessage);
        }

        private void MoveRuleGroup(BlipMoveRuleGroupMessageToService message)
        {
            // BeginInvoke defers the move until the drop handler has returned.
            Dispatcher.BeginInvoke(new Action(() => ViewModel.ReallyMoveRuleGroup(message)));
        }

        private void MoveRule(BlipMoveRuleMessageToService message)
        {
            // BeginInvoke defers the move until the drop handler has returned.
            Dispatcher.BeginInvoke(new Action(() => ViewModel.ReallyMoveRule(message)));
        }

        #endregion
    }
}
