/*
 * Lists the login-failure rules held by a repository, shows the selected one in a details form,
 * and lets the user create, edit, reorder and delete rules. The host must call SetContract first:
 * it stores the contract, hides the editing rows when the repository cannot edit, subscribes to
 * change notifications, and does the first load. Every change follows the same path: a call on the
 * repository, then OnChange to announce it, then LoadLoginRules to rebuild the list from the
 * repository. InputMode (Read, Edit or Create) is the shared state that decides whether the
 * details grid is enabled, whether Save creates or edits, and how priority is assigned.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using Obvilin.ClientCommon.Core;

namespace Obvilin.ClientCommon.WPF
{
    public partial class WinlogonRules : UserControl
    {
        /// <summary>
        /// Bound as the list's ItemsSource. It holds rule view models plus, when editing is
        /// enabled, one trailing new-entry row, which is why other code filters it with OfType.
        /// </summary>
        private ObservableCollection<WinlogonLoginFailRow> LoginRules = new ObservableCollection<WinlogonLoginFailRow>();
        /// <summary>
        /// Assigned only in SetInputMode, so the creation-related properties and the details grid
        /// change together with it.
        /// </summary>
        private InputModes InputMode;

        public WinlogonRules()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Services the host hands to SetContract; ChangesObservable drives reloads, and
        /// SettingsControl receives status text and exceptions.
        /// </summary>
        internal interface IContract
        {
            IRuleRepository RuleRepository { get; }
            void AnnounceChange();
            IObservable<bool> ChangesObservable { get; } //event "sometime after a change has been made"
            ISettingsControl SettingsControl { get; }
        }

        private IContract _contract;
        /// <summary>
        /// The order matters: EditingEnabled must be set before Ready, because LoadLoginRules
        /// checks it to decide whether to append the new-entry row.
        /// </summary>
        internal void SetContract(IContract contract)
        {
            _contract = contract;
            EditingEnabled = contract.RuleRepository.SupportsEditing;
            if (!EditingEnabled)
            {
                // Zero height collapses the editing and cancel/save rows without removing them
                // from the layout tree.
                editingControlRowDefinition.Height = new GridLength(0);
                cancelSaveRowDefinition.Height = new GridLength(0);
            }

            // ObserveOnDispatcher moves the reload onto the UI thread, since LoadLoginRules
            // touches controls. These reloads pass no selection, so any announced change clears
            // the selection.
            contract.ChangesObservable.ObserveOnDispatcher().Subscribe(_ =>
                {
                    LoadLoginRules(null, false);
                });

            Ready();
        }

        /// <summary>
        /// When true, LoadLoginRules asks AuditEventVerifier whether the failure audit is set,
        /// shows the misconfiguration panel, and colours the status with the result.
        /// </summary>
        public bool CheckAuditValidity { get; set; }

        /// <summary>
        /// Read-only dependency property: bindings can read it, but only this class can set it,
        /// through the key. It stays false until SetContract runs.
        /// </summary>
        private static readonly DependencyPropertyKey EditingEnabledPropertyKey
            = DependencyProperty.RegisterReadOnly(
                "EditingEnabled",
                typeof(bool),
                typeof(WinlogonRules),
                new UIPropertyMetadata(false));
        public static readonly DependencyProperty EditingEnabledProperty = EditingEnabledPropertyKey.DependencyProperty;
        public bool EditingEnabled
        {
            get { return (bool)GetValue(EditingEnabledProperty); }
            protected set { SetValue(EditingEnabledPropertyKey, value); }
        }

        /// <summary>
        /// Valid only after SetContract; before that _contract is null and this throws.
        /// </summary>
        private IRuleRepository RuleRepository { get { return _contract.RuleRepository; } }

        private readonly WinlogonRuleConverter _winlogonRuleConverter = new WinlogonRuleConverter();

        private void OnChange()
        {
            _contract.AnnounceChange();
        }

        /// <summary>
        /// Shows the allowed logon types, then loads the rules without a selection and without
        /// taking focus.
        /// </summary>
        private void OnLoad()
        {
            lbLogonTypes.ItemsSource = LogonTypeViewModel.AllowedLogonTypes;
            LoadLoginRules(null, false);
        }

        /// <summary>
        /// Exceptions from loading are passed to the host's HandleException, tagged with this
        /// type's name, instead of propagating.
        /// </summary>
        public void Ready()
        {
            try { OnLoad(); }
            catch (Exception ex) { _contract.SettingsControl.HandleException(GetType().Name, ex); }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (DesignerProperties.GetIsInDesignMode(this))
            {
                return;
            }
        }


        /// <summary>
        /// One-shot handler that LoadLoginRules attaches when giveFocus is true. It unsubscribes
        /// once the containers are generated, even when nothing is selected, so it focuses at most
        /// one row per load.
        /// </summary>
        private void lbRules_GiveFocus(object sender, EventArgs e)
        {
            if (lbRules.ItemContainerGenerator.Status == GeneratorStatus.ContainersGenerated)
            {
                // Only act once.
                lbRules.ItemContainerGenerator.StatusChanged -= lbRules_GiveFocus;
                
                // This method is fired several times before the listbox is ready.
                // Listbox ready:
                if (lbRules.SelectedIndex > -1)
                {
                    // Only on create mode. give focus to the newly created row.
                    var item = lbRules.ItemContainerGenerator.ContainerFromIndex(lbRules.SelectedIndex) as ListBoxItem;
                    if (item == null) return;
                    item.Focus();
                }
            }
        }

        /// <summary>
        /// Rebuilds the list on every call. It converts each repository rule, orders by ascending
        /// Priority (priorities 3, 1, 2 are listed as 1, 2, 3), maps to view models, and appends
        /// the new-entry row when editing is enabled. It then restores the selection by ID and
        /// refreshes the buttons, the audit panel and the host's status line.
        /// </summary>
        private void LoadLoginRules(Guid? selectedRuleID = null, bool giveFocus = true)
        {
            LoginRules.Clear();

            var rules = RuleRepository.GetAllRules();

            var winlogonRules = rules
                .Select(r => _winlogonRuleConverter.GetConcreteRule(r))
                .OrderBy(r => r.Priority)
                .Select(wlr => new WinlogonLoginRuleViewModel
                    {
                        ID = wlr.ID,
                        Enabled = wlr.Enabled,
                        Accounts = wlr.Accounts,
                        Domains = wlr.Domains,
                        LockoutTimeSpan = wlr.BlockDuration,
                        TriggerTimeSpan = wlr.Period,
                        TriggingCount = wlr.TriggerCount,
                        Name = wlr.Name,
                        Priority = wlr.Priority,
                        LogonTypes = LogonTypeViewModel.GetTypesFromInts(wlr.LogonTypes),
                        Status2008 = wlr.Status,
                        SubStatus2008 = wlr.SubStatus
                    }
                );
            foreach (var winlogonRule in winlogonRules)
            {
                LoginRules.Add(winlogonRule);
            }

            // Counted before the new-entry row is added, and only from rule view models, so the
            // placeholder never counts as a rule.
            var enabledRuleCount = LoginRules.OfType<WinlogonLoginRuleViewModel>().Count(s => s.Enabled);

            // Show input entry for new rules?
            if (EditingEnabled)
                LoginRules.Add(WinlogonNewEntryRow.Instance);

            // Null when no ID is passed or when the rule is no longer present, for example after
            // it was deleted; the list then ends with no selection.
            var selectedRule = selectedRuleID == null ? null : LoginRules.OfType<WinlogonLoginRuleViewModel>().FirstOrDefault(r => r.ID == selectedRuleID.Value);
            
            if (giveFocus)
            {
                // Attached before ItemsSource is assigned, so the generator status change caused
                // by the new source reaches the handler.
                lbRules.ItemContainerGenerator.StatusChanged += lbRules_GiveFocus;
            }

            lbRules.ItemsSource = LoginRules;
            // Changing SelectedIndex raises SelectionChanged, which calls ShowDetails, so this
            // line also resets the input mode and the form to match the selection (-1 gives Read
            // mode and cleared fields).
            lbRules.SelectedIndex = selectedRule == null? -1: LoginRules.IndexOf(selectedRule);

            EnableButtons();

            bool valid;
            // valid only affects the status colour; when audit checking is off, rules are always
            // treated as valid.
            if (CheckAuditValidity)
            {
                valid = !Core.AuditEventVerifier.IsFailureDefinitelyNotSet;
                misconfiguredPanel.Visibility = valid ? Visibility.Collapsed : Visibility.Visible;
            }
            else
            {
                valid = true;
                misconfiguredPanel.Visibility = Visibility.Collapsed;
            }

            // The count text, a sentence and a brush: 1 enabled rule gives "1 login rule is
            // active.", 0 gives "No login rules are active." Green means enabled and valid,
            // crimson means enabled but audit invalid, gray means none enabled.
            _contract.SettingsControl.UpdateStatus(enabledRuleCount.ToString(),
                                            $"{(enabledRuleCount > 0 ? enabledRuleCount.ToString() : "No")} login {(enabledRuleCount == 1 ? "rule is" : "rules are")} active{(enabledRuleCount == 1 ? "" : "")}.",
                                            enabledRuleCount > 0 ? valid ? Brushes.ForestGreen : Brushes.Crimson : Brushes.DimGray);
        }

        //bugfix: don't use binding to listbox here. When you remove and add new entries to the listbox, it updates it automatically.
        //so when you click on the entry "new entry", it is removed and re-created - losing focus
        //keep the double binding TO the listbox (here) (another bugfix shown on MDIAlertsDisplay)
        public static readonly DependencyProperty BeingCreatedNameProperty = DependencyProperty.Register("BeingCreatedName", typeof(string), typeof(WinlogonRules), new PropertyMetadata(null));
        /// <summary>
        /// These creation-state flags exist for the XAML to bind to; SetInputMode and the name
        /// box's TextChanged handler keep them current.
        /// </summary>
        public static readonly DependencyProperty IsBeingCreatedEmptyProperty = DependencyProperty.Register("IsBeingCreatedEmpty", typeof(bool), typeof(WinlogonRules), new PropertyMetadata(false));
        public static readonly DependencyProperty IsBeingCreatedProperty = DependencyProperty.Register("IsBeingCreated", typeof(bool), typeof(WinlogonRules), new PropertyMetadata(false));
        public static readonly DependencyProperty IsBeingCreatedNonEmptyProperty = DependencyProperty.Register("IsBeingCreatedNonEmpty", typeof(bool), typeof(WinlogonRules), new PropertyMetadata(false));

        public string BeingCreatedName
        {
            get { return (string)GetValue(BeingCreatedNameProperty); }
            set { SetValue(BeingCreatedNameProperty, value); }
        }
        /// <summary>
        /// Setting this recomputes IsBeingCreatedNonEmpty, but only when the CLR setter runs, not
        /// when the value is written directly with SetValue.
        /// </summary>
        public bool IsBeingCreatedEmpty
        {
            get { return (bool)GetValue(IsBeingCreatedEmptyProperty); }
            set
            {
                SetValue(IsBeingCreatedEmptyProperty, value);
                IsBeingCreatedNonEmpty = IsBeingCreated && !IsBeingCreatedEmpty;
            }
        }
        /// <summary>
        /// Like IsBeingCreatedEmpty, this recomputes the derived NonEmpty flag from both inputs.
        /// </summary>
        public bool IsBeingCreated
        {
            get { return (bool)GetValue(IsBeingCreatedProperty); }
            set
            {
                SetValue(IsBeingCreatedProperty, value);
                IsBeingCreatedNonEmpty = IsBeingCreated && !IsBeingCreatedEmpty;
            }
        }
        public bool IsBeingCreatedNonEmpty
        {
            get { return (bool)GetValue(IsBeingCreatedNonEmptyProperty); }
            set { SetValue(IsBeingCreatedNonEmptyProperty, value); }
        }

        /// <summary>
        /// Selecting the new-entry row switches to Create mode. Selecting a rule switches to Edit
        /// mode and fills the form. Selecting nothing switches to Read mode and leaves the form
        /// cleared.
        /// </summary>
        private void ShowDetails()
        {
            var selected = lbRules.SelectedItem;

            var create = selected is WinlogonNewEntryRow;

            if (create)
            {
                EnterCreateMode();
                return;
            }

            // Edit mode:
            var model = lbRules.SelectedItem as WinlogonLoginRuleViewModel;

            var enableInput = model != null;

            // The mode is set before ClearDetails, because SetInputMode copies the current name
            // text into BeingCreatedName.
            SetInputMode(enableInput ? InputModes.Edit : InputModes.Read);
            EnableButtons();
            ClearDetails();

            if (model == null) return;

            // Uses the model's own logon-type list, so ticking types in the form changes that
            // model's objects.
            lbLogonTypes.ItemsSource = model.LogonTypes;

            txtBoxRuleName.Text = model.Name;
            // Names are shown joined with ", ", the same separator that ValidateModel splits on
            // when saving.
            txtBoxAccounts.Text = string.Join(", ", model.Accounts);
            txtBoxDomains.Text = string.Join(", ", model.Domains);

            // Only days, hours and minutes are shown. A span of 1 day 2 h 30 min 15 s appears as
            // 1, 2, 30, and saving it rebuilds the span with 0 seconds.
            txtBoxLockoutDays.Text = model.LockoutTimeSpan.Days.ToString();
            txtBoxLockoutHours.Text = model.LockoutTimeSpan.Hours.ToString();
            txtBoxLockoutMins.Text = model.LockoutTimeSpan.Minutes.ToString();

            txtBoxTriggerCount.Text = model.TriggingCount.ToString();
            txtBoxTriggerDays.Text = model.TriggerTimeSpan.Days.ToString();
            txtBoxTriggerHours.Text = model.TriggerTimeSpan.Hours.ToString();
            txtBoxTriggerMins.Text = model.TriggerTimeSpan.Minutes.ToString();

            checkBoxEnabled.IsChecked = model.Enabled;
        }

        /// <summary>
        /// Cancel and Save need a non-Read mode. Up and Down need a selected rule and at least two
        /// rules. Example: with 3 rules and index 2 selected, Down is off (2 &lt; 2 fails) and Up
        /// is on. With the new-entry row selected, itemIsSelected is false.
        /// </summary>
        private void EnableButtons()
        {
            var enableInput = InputMode != InputModes.Read && EditingEnabled;
            btnCancel.IsEnabled = enableInput;
            btnSave.IsEnabled = enableInput;

            var itemIsSelected = lbRules.SelectedItem as WinlogonLoginRuleViewModel != null;

            var index = lbRules.SelectedIndex;
            // Counts only rules; lbRules.Items may also contain the new-entry row, so index and
            // itemCount are compared within the rule rows.
            var row = lbRules.Items.OfType<WinlogonLoginRuleViewModel>();
            var itemCount = row.Count();

            var enableItemButtons = itemCount <= 1 ? false : itemIsSelected;

            btnDown.IsEnabled = enableItemButtons && index < itemCount - 1 && EditingEnabled;
            btnUp.IsEnabled = enableItemButtons && index > 0 && EditingEnabled;
            btnDeleteRule.IsEnabled = itemIsSelected && EditingEnabled;
        }

        /// <summary>
        /// Resets every field to blank, restores the full list of allowed logon types, and ticks
        /// Enabled by default.
        /// </summary>
        private void ClearDetails()
        {
            lbLogonTypes.ItemsSource = LogonTypeViewModel.AllowedLogonTypes.ToArray();

            txtBoxRuleName.Text = string.Empty;
            txtBoxAccounts.Text = string.Empty;
            txtBoxDomains.Text = string.Empty;

            txtBoxLockoutDays.Text = string.Empty;
            txtBoxLockoutHours.Text = string.Empty;
            txtBoxLockoutMins.Text = string.Empty;

            txtBoxTriggerCount.Text = string.Empty;
            txtBoxTriggerDays.Text = string.Empty;
            txtBoxTriggerHours.Text = string.Empty;
            txtBoxTriggerMins.Text = string.Empty;

            checkBoxEnabled.IsChecked = true;
        }

        /// <summary>
        /// Swaps the selected rule with the rule above it in the repository, then reloads with the
        /// same rule selected. Index 0 or no selected rule does nothing.
        /// </summary>
        private void btnUp_Click(object sender, RoutedEventArgs e)
        {
            var model = lbRules.SelectedItem as WinlogonLoginRuleViewModel;
            var index = lbRules.SelectedIndex;

            if (index == 0 || model == null) return;

            var surrogate = lbRules.Items[index - 1] as WinlogonLoginRuleViewModel;

            // If the row above is not a rule, no swap happens, but the change is still announced
            // and the list is still reloaded.
            if (model != null && surrogate != null)
            {
                RuleRepository.OrderingSwapPlaces(model.ID, surrogate.ID);
            }

            OnChange();
            LoadLoginRules(model.ID, false);
        }

        /// <summary>
        /// Mirror of btnUp_Click using the row below. When the new-entry row is last, the last
        /// rule's neighbour is not a rule, so the swap is skipped.
        /// </summary>
        private void btnDown_Click(object sender, RoutedEventArgs e)
        {
            var model = lbRules.SelectedItem as WinlogonLoginRuleViewModel;
            var index = lbRules.SelectedIndex;

            if (index == lbRules.Items.Count - 1 || model == null) return;

            var surrogate = lbRules.Items[index + 1] as WinlogonLoginRuleViewModel;

            if (model != null && surrogate != null)
            {
                RuleRepository.OrderingSwapPlaces(model.ID, surrogate.ID);
            }

            OnChange();
            LoadLoginRules(model.ID, false);
        }

        /// <summary>
        /// After removal, LoadLoginRules uses its defaults: no selection, and the focus handler is
        /// attached.
        /// </summary>
        private void btnDeleteRule_Click(object sender, RoutedEventArgs e)
        {
            var model = lbRules.SelectedItem as WinlogonLoginRuleViewModel;

            if (model == null) return;

            RuleRepository.RemoveRule(model.ID);

            OnChange();
            LoadLoginRules();
        }

        private void btnNewRule_Click(object sender, RoutedEventArgs e)
        {
            EnterCreateMode();
        }
        /// <summary>
        /// Puts the form into Create mode and fills in defaults: lockout of 1 day and 1 minute,
        /// trigger of 5 attempts within 1 day and 1 minute, and all allowed logon types ticked.
        /// </summary>
        private void EnterCreateMode()
        {
            SetInputMode(InputModes.Create);
            EnableButtons();
            ClearDetails();

            var allowedLogonTypes = LogonTypeViewModel.AllowedLogonTypes.ToArray();
            foreach (var logonType in allowedLogonTypes)
                logonType.IsSelected = true;

            lbLogonTypes.ItemsSource = allowedLogonTypes;

            txtBoxLockoutDays.Text = "1";
            txtBoxLockoutHours.Text = "0";
            txtBoxLockoutMins.Text = "1";
            txtBoxTriggerCount.Text = "5";
            txtBoxTriggerDays.Text = "1";
            txtBoxTriggerHours.Text = "0";
            txtBoxTriggerMins.Text = "1";

            checkBoxEnabled.IsEnabled = true;

            // Set explicitly because SetInputMode has just reset it to false, and the name box now
            // starts empty.
            IsBeingCreatedEmpty = true;

            txtBoxRuleName.Focus();
            txtBoxRuleName.SelectAll();
        }

        private void lbRules_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ShowDetails();
        }

        private void lbRules_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            
        }

        /// <summary>
        /// Returns to Read mode and reloads with nothing selected, discarding any unsaved form
        /// input.
        /// </summary>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Guid? rowToReload = null; // do not load the currently selected rule again, for anything
            SetInputMode(InputModes.Read);
            LoadLoginRules(rowToReload);
        }

        /// <summary>
        /// Besides storing the mode, this takes a snapshot of the name box into BeingCreatedName
        /// and clears the empty flag. The details grid is disabled only in Read mode.
        /// </summary>
        private void SetInputMode(InputModes newMode)
        {
            InputMode = newMode;

            IsBeingCreated = newMode == InputModes.Create;
            BeingCreatedName = txtBoxRuleName.Text;
            IsBeingCreatedEmpty = false;
            
            labelCreating.Visibility = newMode == InputModes.Create ? Visibility.Visible : Visibility.Collapsed;
            
            gridDetails.IsEnabled = !(newMode == InputModes.Read);
        }

        /// <summary>
        /// Blank text counts as valid and yields 0. Text that does not parse as an integer shows a
        /// message and fails. " 12 " yields 12, and negative numbers parse successfully.
        /// </summary>
        private bool ValidateNumberBox(TextBox tb, out int i)
        {
            var text = tb.Text.Trim();
            i = 0;

            if (string.IsNullOrEmpty(text)) return true;

            if (!int.TryParse(text, out i))
            {
                MessageBox.Show("Invalid amount. Must only contain numbers.");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Checks the name, then name uniqueness (Create only), then the numeric boxes and the
        /// non-zero rules. It writes into the model only after every check passes, so a failed
        /// check leaves the model untouched.
        /// </summary>
        private bool ValidateModel(WinlogonLoginRuleViewModel model)
        {
            if (model == null) return false;

            var maxPriority = 0;

            var ruleName = txtBoxRuleName.Text.Trim();

            if (string.IsNullOrEmpty(ruleName))
            {
                MessageBox.Show("Please enter a name for this rule.", "Invalid name", MessageBoxButton.OK);
                return false;
            }

            if (InputMode == InputModes.Create)
            {
                var rules = RuleRepository;
                var nameExists = rules.HasRuleWithName(ruleName);
                if (nameExists)
                {
                    MessageBox.Show("The rule name \"" + ruleName +
                                    "\" already exists. Rule names must be unique. Please try a different name",
                                    "Invalid name", MessageBoxButton.OK);
                    return false;
                }

                // A new rule goes after all existing ones: if the highest current priority is 4,
                // the new rule gets 5. In Edit mode maxPriority stays 0 and is not used.
                maxPriority = rules.GetCurrentMaxPriority();
            }

            int triggerDays = 0, triggerHours = 0, triggerMins = 0;
            if (!ValidateNumberBox(txtBoxTriggerDays, out triggerDays)) return false;
            if (!ValidateNumberBox(txtBoxTriggerHours, out triggerHours)) return false;
            if (!ValidateNumberBox(txtBoxTriggerMins, out triggerMins)) return false;

            int lockoutDays = 0, lockoutHours = 0, lockoutMins = 0;
            if (!ValidateNumberBox(txtBoxLockoutDays, out lockoutDays)) return false;
            if (!ValidateNumberBox(txtBoxLockoutHours, out lockoutHours)) return false;
            if (!ValidateNumberBox(txtBoxLockoutMins, out lockoutMins)) return false;

            var triggerCount = 0;
            if (!ValidateNumberBox(txtBoxTriggerCount, out triggerCount)) return false;

            // TimeSpan(days, hours, minutes, seconds). Blank boxes are 0, so all-blank boxes give
            // a zero span and are rejected below; 0 days and 25 hours is accepted as 1500 minutes.
            var triggerTimeSpan = new TimeSpan(triggerDays, triggerHours, triggerMins, 0);
            var lockoutTimeSpan = new TimeSpan(lockoutDays, lockoutHours, lockoutMins, 0);

            if ((int)triggerTimeSpan.TotalMinutes == 0)
            {
                MessageBox.Show("Trigger timespan cannot be 0. The minimum trigger timespan is 1 minute.");
                return false;
            }
            if ((int)lockoutTimeSpan.TotalMinutes == 0)
            {
                MessageBox.Show("Lockout timespan cannot be 0. The minimum lockout timespan is 1 minute.");
                return false;
            }

            // Only exactly 0 is rejected here; a blank box also becomes 0.
            if (triggerCount == 0)
            {
                MessageBox.Show("Attempts to trigger cannot be 0. The minimum attempts to trigger is 1 minute.");
                return false;
            }

            model.LockoutTimeSpan = lockoutTimeSpan;
            model.TriggerTimeSpan = triggerTimeSpan;
            model.Name = ruleName;
            model.Priority = InputMode == InputModes.Edit ? model.Priority : maxPriority + 1;
            model.TriggingCount = triggerCount;
            // Parts are split on commas and trimmed, so "a, b" stores "b"; blank parts are
            // dropped, so an empty box stores no names.
            model.Accounts = new HashSet<string>(txtBoxAccounts.Text.Split(',').Select(s => s.Trim()).Where(s => s.Length > 0));
            model.Domains = new HashSet<string>(txtBoxDomains.Text.Split(',').Select(s => s.Trim()).Where(s => s.Length > 0));
            // An indeterminate (null) checkbox counts as disabled.
            model.Enabled = checkBoxEnabled.IsChecked.GetValueOrDefault();

            return true;
        }

        /// <summary>
        /// Builds the model from the form, validates it, reads the logon types from the list,
        /// converts everything to a detector rule, and either creates or edits it. It then
        /// announces the change, reports the result, and reloads with the saved rule selected.
        /// </summary>
        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            var model = GetCurrentModel();
            if (model == null) return;

            var validated = ValidateModel(model);
            if (!validated) return;

            var logonTypes = lbLogonTypes.Items.OfType<LogonTypeViewModel>().ToArray();

            var logonTypeString = LogonTypeViewModel.GetDataStringFromTypes(logonTypes);
            var logonTypeInts = LogonTypeViewModel.GetDataIntsFromTypes(logonTypes);

            var rules = RuleRepository;
            var isCreate = InputMode == InputModes.Create;

            // A create gets a fresh Guid in the record; the view model's ID is Guid.Empty at that
            // point.
            var record = _winlogonRuleConverter.GetDetectorRule(new WinlogonDetectorRuleModel(isCreate ? Guid.NewGuid() : model.ID,
                                                                                        model.Name,
                                                                                        model.Enabled,
                                                                                        model.TriggingCount,
                                                                                        model.TriggerTimeSpan,
                                                                                        model.LockoutTimeSpan,
                                                                                        model.Priority,
                                                                                        logonTypeInts,
                                                                                        model.Accounts,
                                                                                        model.Domains,
                                                                                        model.Status2008,
                                                                                        model.SubStatus2008
                                                                                       ));

            var modelID = model.ID;

            if (isCreate)
            {
                // The ID used for reselection comes from the repository's return value, not from
                // the Guid generated above.
                modelID = rules.CreateRule(record);
            }
            else if (InputMode == InputModes.Edit)
            {
                rules.EditRule(modelID, record);
            }

            OnChange();

            if (InputMode == InputModes.Create)
            {
                MessageBox.Show("New logon failure rule created!", "Success!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
            else
            {
                MessageBox.Show("Logon failure rule has been saved.", "Saved.", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }

            // After a successful save the form stays in Edit mode for the saved rule; the reload's
            // selection change then shows it again.
            SetInputMode(InputModes.Edit);
            LoadLoginRules(modelID);
        }

        /// <summary>
        /// In Create mode this returns a new model with Guid.Empty and default values for the
        /// fields the form does not set, such as Status2008. Otherwise it returns the selected
        /// rule, or null when the selection is not a rule.
        /// </summary>
        private WinlogonLoginRuleViewModel GetCurrentModel()
        {
            WinlogonLoginRuleViewModel model;

            if (InputMode == InputModes.Create)
            {
                // get input from user
                model = new WinlogonLoginRuleViewModel
                        {
                            ID = Guid.Empty,
                        };
            }
            else
            {
                model = lbRules.SelectedItem as WinlogonLoginRuleViewModel;
            }
            return model;
        }

        private void buttonLogonTypesReference_Click(object sender, RoutedEventArgs e)
        {
            Process.Start("https://msdn.microsoft.com/en-us/library/windows/desktop/cc976318.aspx");
        }

        private void MisconfiguredResolveButton_OnClick(object sender, RoutedEventArgs e)
        {
            // Passes whether any rule is active and the host window to the audit verifier;
            // afterwards the panel is only refreshed by the next LoadLoginRules.
            Core.AuditEventVerifier.VerifyAuditPolicyIfAnyWinlogonDetectorRules(RuleRepository.HasAnyActiveRules, _contract.SettingsControl.Window, false);
        }

        /// <summary>
        /// Only in Create mode, this keeps the empty flag and the displayed name in step with each
        /// keystroke; a whitespace-only name counts as empty.
        /// </summary>
        private void txtBoxRuleName_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (InputMode == InputModes.Create)
            {
                // Live update
                var name = txtBoxRuleName.Text;
                IsBeingCreatedEmpty = string.IsNullOrWhiteSpace(name);
                BeingCreatedName = txtBoxRuleName.Text;
            }
        }
    }
}
