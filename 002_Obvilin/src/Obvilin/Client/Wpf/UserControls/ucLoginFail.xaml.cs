/*
 * Lists failed-logon lockout rules from a rule repository and lets the user view, create, edit,
 * delete and reorder them, publishing a change event after each write. SetUniverse has to run
 * before any loading, since every repository and event call goes through _universe. LoadLoginRules
 * rebuilds the shared LoginRules collection in priority order, appends a new-entry row, restores
 * the selection and updates the status banner. Selection changes drive ShowDetails, which fills
 * the detail fields or enters create mode. The InputMode field, changed through SetInputMode,
 * decides which buttons work, whether the detail grid is editable, and whether Save creates or
 * edits a rule.
 */
using Microsoft.Win32;
using Obvilin.Client.LocalDatabase;
using Obvilin.Client.Repository;
using Obvilin.ClientCommon.WPF;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using System.Windows.Media;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.ServiceProcess;

namespace Obvilin.Client.Wpf.UserControls
{
    /// <summary>
    /// Interaction logic for ucLoginFail.xaml
    /// </summary>
    public partial class ucLoginFail : SettingsControlWithUniverse
    {

        #region _privates

        #region _choosingStatuses

        /// <summary>
        /// Created on the first load and cleared on later ones; holds the rule rows in priority
        /// order followed by the new-entry row as the last item.
        /// </summary>
        private ObservableCollection<WinlogonLoginFailRow> LoginRules;
        #endregion _choosingStatuses

        #region settings

        /// <summary>
        /// Set by SetUniverse; every repository and event call dereferences it, so OnLoad must not
        /// run before it is assigned.
        /// </summary>
        private Universe _universe;
         
        /// <summary>
        /// Starts with no selection, so Save and Cancel stay disabled until a rule row is chosen or
        /// creation starts.
        /// </summary>
        private ControlInputMode InputMode = ControlInputMode.ViewingNoSelection;


        /// <summary>
        /// ViewingNoSelection keeps the details read-only, ViewingSelection makes Save edit the
        /// selected rule, and CreatingNew makes Save create a rule with priority one above the
        /// current maximum.
        /// </summary>
        private enum ControlInputMode
        {
            ViewingNoSelection,
            ViewingSelection,
            CreatingNew
        }
        #endregion settings
        #endregion _privates

        #region logic

        public ucLoginFail()
        {
            InitializeComponent();

        }

        /// <summary>
        /// Only stores the universe; rules are loaded later through ProvideStatus or the Loaded
        /// event.
        /// </summary>
        internal override void SetUniverse(Universe universe)
        {
            _universe = universe;
        }

        /// <summary>
        /// Called after every create, edit, delete or swap so subscribers of the service events
        /// publisher learn that the rule table changed.
        /// </summary>
        private void OnChange()
        {
            _universe.ServiceEventsPublisher.SendEvent(new DatabaseChangeServiceEvent(ServiceEventTypes.DatabaseChangeTotal));
        }

        /// <summary>
        /// Reloads the rule list each time status is requested, after the base class has done its
        /// own work.
        /// </summary>
        public override void ProvideStatus()
        {
            base.ProvideStatus();
            OnLoad();
        }

        /// <summary>
        /// Resets the logon type list to the allowed set, then reloads the rules with nothing
        /// selected and no focus request.
        /// </summary>
        private void OnLoad()
        {
            lbLogonTypes.ItemsSource = LogonTypeViewModel.AllowedLogonTypes;      

            LoadLoginRules(null, false);
        }

        /// <summary>
        /// Loaded also calls OnLoad, so the rules can be loaded both here and from ProvideStatus.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            OnLoad();

        }

        /// <summary>
        /// One-shot handler that waits until the list box has generated its item containers, then
        /// unsubscribes itself so later generator status changes do not move focus again; the
        /// selected row's container only exists after generation.
        /// </summary>
        private void lbRules_GiveFocus(object sender, EventArgs e)
        {
            if (lbRules.ItemContainerGenerator.Status == System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
            {
                lbRules.ItemContainerGenerator.StatusChanged -= lbRules_GiveFocus;

                // Give focus

                if (lbRules.SelectedIndex > -1)
                {
                    // ContainerFromIndex returns null for an item without a realised container,
                    // which is why the null check comes before focusing.
                    var container = lbRules.ItemContainerGenerator.ContainerFromIndex(lbRules.SelectedIndex) as ListBoxItem;
                    if (container != null)
                    {
                        container.Focus();
                    }
                    
                }

            }
        }

      
        /// <summary>
        /// Rebuilds the list from the repository; for example, rules with priorities 3, 1 and 2
        /// appear as 1, 2, 3, and the new-entry row lands at index 3. If selectedRuleID is null or
        /// matches no rule, SelectedIndex becomes -1.
        /// </summary>
        private void LoadLoginRules(Guid? selectedRuleID = null, bool giveFocus = true)
        {
           
            if (LoginRules == null)
            {
                LoginRules = new ObservableCollection<WinlogonLoginFailRow>();
            }
            else
            {
                LoginRules.Clear();
            }

            var rRepo = new WinlogonRuleRepository(_universe.RepositoryFactory);
            // Durations are stored as whole minutes and turned into TimeSpans here; 1500 minutes
            // shows later as 1 day, 1 hour, 0 minutes.
            var allRules = rRepo.GetAllRules().OrderBy(r => r.Priority).Select(wlr => new WinlogonLoginRuleViewModel
            {
                ID = wlr.WinlogonRuleID,
                Enabled = wlr.Enabled,
                Accounts = wlr.Accounts,
                Domains = wlr.Domains,
                LockoutTimeSpan = TimeSpan.FromMinutes(wlr.LockoutDurationMinutes),
                TriggerTimeSpan = TimeSpan.FromMinutes(wlr.TriggerDurationMinutes),
                TriggingCount = wlr.TriggerOccurances,
                Name = wlr.RuleName,
                Priority = wlr.Priority,
                LogonTypes = LogonTypeViewModel.GetTypesFromString(wlr.LogonTypes)
            });

            foreach (WinlogonLoginRuleViewModel rule in allRules)
            {
                LoginRules.Add(rule);
            }

            // Counted before the new-entry row is added; OfType keeps only rule view models.
            var enabledRulesCount = LoginRules.OfType<WinlogonLoginRuleViewModel>().Where(s => s.Enabled).Count();

            // This row is always the last item; selecting it switches the details into create mode
            // in ShowDetails.
            LoginRules.Add(WinlogonNewEntryRow.Instance);
            
            // Selected the row with the GUID (if its available) - if not, nothing will be selected
            var selectedRule = selectedRuleID.HasValue ? LoginRules.OfType<WinlogonLoginRuleViewModel>().FirstOrDefault(r => r.ID == selectedRuleID.Value) : null;


            // Give focus / highlight
            if (giveFocus)
            {
  
                // Subscribed before ItemsSource is assigned, so the generator status change caused
                // by the new source reaches the handler.
                lbRules.ItemContainerGenerator.StatusChanged += lbRules_GiveFocus;
            }

            lbRules.ItemsSource = LoginRules;
            // Setting SelectedIndex can raise SelectionChanged, which runs ShowDetails and may
            // change InputMode before EnableButtons below.
            lbRules.SelectedIndex = selectedRule == null ? -1 : LoginRules.IndexOf(selectedRule);

            EnableButtons();
            // With 0 enabled rules the text reads "No rules are currently active" in dim gray;
            // with 1 it reads "1 rule is currently active" in green.
            UpdateStatus(enabledRulesCount.ToString(),
                  string.Format("{0} {1} {2} active", enabledRulesCount > 0 ? enabledRulesCount.ToString() : "No", enabledRulesCount == 1 ? "rule is" : "rules are", enabledRulesCount == 1 ? "currently" : "currently"),
                  enabledRulesCount > 0 ? Brushes.ForestGreen : Brushes.DimGray);
        }

        /// <summary>
        /// The new-entry row leads to create mode, a rule fills editable fields from the rule, and
        /// no selection leaves cleared, read-only fields.
        /// </summary>
        private void ShowDetails()
        {
            object selectedItem = lbRules.SelectedItem;

            if (selectedItem is WinlogonNewEntryRow)
            {
                EnterCreateMode();
            }
            else
            {

                var selectedRule = selectedItem as WinlogonLoginRuleViewModel;
                // The mode has to be set before EnableButtons, which reads InputMode.
                SetInputMode(selectedRule != null ? ControlInputMode.ViewingSelection : ControlInputMode.ViewingNoSelection); // toggles gridDetails editability

                EnableButtons();

                ClearDetails();

                if (selectedRule != null)
                {
                    // The list box is bound to the selected rule's own logon type items, and Save
                    // reads the types back from lbLogonTypes.
                    lbLogonTypes.ItemsSource = selectedRule.LogonTypes;
                    txtBoxRuleName.Text = selectedRule.Name;
                    txtBoxAccounts.Text = selectedRule.Accounts;
                    txtBoxDomains.Text = selectedRule.Domains;
                    // Days, Hours and Minutes split the span, so 90 minutes appears as 0, 1 and
                    // 30.
                    txtBoxLockoutDays.Text = selectedRule.LockoutTimeSpan.Days.ToString();
                    txtBoxLockoutHours.Text = selectedRule.LockoutTimeSpan.Hours.ToString();
                    txtBoxLockoutMins.Text = selectedRule.LockoutTimeSpan.Minutes.ToString();
                    txtBoxTriggerCount.Text = selectedRule.TriggingCount.ToString();
                    txtBoxTriggerDays.Text = selectedRule.TriggerTimeSpan.Days.ToString();
                    txtBoxTriggerHours.Text = selectedRule.TriggerTimeSpan.Hours.ToString();
                    txtBoxTriggerMins.Text = selectedRule.TriggerTimeSpan.Minutes.ToString();
                    checkBoxEnabled.IsChecked = selectedRule.Enabled;     
                }
            }
            
        }

        /// <summary>
        /// Save and Cancel work in either editing mode. With three rules lastRuleIndex is 2, so
        /// index 0 enables only Down and index 2 only Up. The new-entry row is not a rule view
        /// model, so selecting it disables Up, Down and Delete.
        /// </summary>
        private void EnableButtons()
        {
            bool IsInEditMode = InputMode != ControlInputMode.ViewingNoSelection;

            btnCancel.IsEnabled = IsInEditMode;
            btnSave.IsEnabled = IsInEditMode;

            var rule = lbRules.SelectedItem as WinlogonLoginRuleViewModel;
            bool itemSelected = rule != null;
            int index = lbRules.SelectedIndex;
            int lastRuleIndex = lbRules.Items.OfType<WinlogonLoginRuleViewModel>().Count() - 1;
            // With zero or one rule, lastRuleIndex is -1 or 0 and both reorder buttons stay
            // disabled.
            bool enableButtonsByCount = lastRuleIndex <= 0 ? false : itemSelected;

            btnDown.IsEnabled = enableButtonsByCount && index < lastRuleIndex;
            btnUp.IsEnabled = enableButtonsByCount && index > 0;
            btnDeleteRule.IsEnabled = itemSelected;
        }

        private void ClearDetails()
        {
            // Puts the allowed logon types back in the list in place of any rule's own list.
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
            // Blank details default to an enabled rule.
            checkBoxEnabled.IsChecked = true;
        }

        #endregion logic

        #region events

        /// <summary>
        /// Swaps priorities with the row above, publishes the change and reloads with the moved
        /// rule still selected; index 0 has no row above, so it returns early.
        /// </summary>
        private void btnUp_Click(object sender, RoutedEventArgs e)
        {
            
            var currentRule = lbRules.SelectedItem as WinlogonLoginRuleViewModel;

            var index = lbRules.SelectedIndex;

            if (index == 0)
            {
                return;
            }

            // The as-cast yields null for any row that is not a rule, and the swap runs only when
            // both rows are rules.
            var targetRule = lbRules.Items[index - 1] as WinlogonLoginRuleViewModel;

            // Go
            if (currentRule != null && targetRule != null)
            {
                var ruleRepo = new WinlogonRuleRepository(_universe.RepositoryFactory);
                ruleRepo.OrderingSwapPlaces(currentRule.ID, targetRule.ID);
            }
            OnChange();
            LoadLoginRules(currentRule.ID, false);
            
        }

        private void btnDown_Click(object sender, RoutedEventArgs e)
        {
           
            var currentRule = lbRules.SelectedItem as WinlogonLoginRuleViewModel;

            var index = lbRules.SelectedIndex;

            // The last item is the new-entry row. With three rules, the rule at index 2 has the
            // new-entry row as its neighbour, so targetRule is null and no swap happens.
            if (index == lbRules.Items.Count - 1)
            {
                return;
            }

            var targetRule = lbRules.Items[index + 1] as WinlogonLoginRuleViewModel;
            
            // Go
            if (currentRule != null && targetRule != null)
            {
                var ruleRepo = new WinlogonRuleRepository(_universe.RepositoryFactory);
                ruleRepo.OrderingSwapPlaces(currentRule.ID, targetRule.ID);
            }
            OnChange();
            LoadLoginRules(currentRule.ID, false);
        }

        /// <summary>
        /// Deletes the selected rule and reloads with the defaults, so nothing is selected
        /// afterwards but focus is requested; EnableButtons enables this button only while a rule
        /// is selected.
        /// </summary>
        private void btnDeleteRule_Click(object sender, RoutedEventArgs e)
        {
            var currentRule = lbRules.SelectedItem as WinlogonLoginRuleViewModel;
            var ruleRepo = new WinlogonRuleRepository(_universe.RepositoryFactory);
            ruleRepo.RemoveRule(currentRule.ID);
            OnChange();
            LoadLoginRules();
        }

        private void btnNewRule_Click(object sender, RoutedEventArgs e)
        {
           EnterCreateMode();
        }

        /// <summary>
        /// Pre-fills new-rule defaults: every allowed logon type selected, a 5-hour lockout, and a
        /// trigger of 5 failures within 6 hours.
        /// </summary>
        private void EnterCreateMode()
        {
            SetInputMode(ControlInputMode.CreatingNew); // toggles gridDetails editability
           
            EnableButtons();

            ClearDetails();

            // Set up the defaults
            LogonTypeViewModel[] logonTypes = LogonTypeViewModel.AllowedLogonTypes.ToArray();
            // Every logon type starts selected, so a new rule applies to all logon types unless
            // the user unticks some.
            foreach (LogonTypeViewModel lm in logonTypes) { lm.IsSelected = true; }
            lbLogonTypes.ItemsSource = logonTypes;

            txtBoxLockoutDays.Text = "0";
            txtBoxLockoutHours.Text = "5";
            txtBoxLockoutMins.Text = "0";
            txtBoxTriggerCount.Text = "5";
            txtBoxTriggerDays.Text = "0";
            txtBoxTriggerHours.Text = "6";
            txtBoxTriggerMins.Text = "0";
            checkBoxEnabled.IsEnabled = true;

        }

        /// <summary>
        /// Every selection change, including those caused by LoadLoginRules setting SelectedIndex,
        /// refreshes the detail panel.
        /// </summary>
        private void lbRules_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ShowDetails();
        }

        #endregion events

        private void lbRules_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            
        }

       
        /// <summary>
        /// Abandons any edit or creation in progress and reloads from the repository, so unsaved
        /// text box contents are thrown away.
        /// </summary>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Guid? selectedGUID = null; // we want nothing selected.
            SetInputMode(ControlInputMode.ViewingNoSelection);
            LoadLoginRules(selectedGUID, true);
        }

        /// <summary>
        /// Keeps the "creating" label and the details grid's enabled state in step with InputMode.
        /// </summary>
        private void SetInputMode(ControlInputMode newMode)
        {
            InputMode = newMode;
            labelCreating.Visibility = newMode == ControlInputMode.CreatingNew ? Visibility.Visible : Visibility.Collapsed;
            gridDetails.IsEnabled = !(newMode == ControlInputMode.ViewingNoSelection);
        }

        /// <summary>
        /// Validates a WPF textbox for having a number. If no number is given then "0" is assumed. (no validation error will be given).
        /// </summary>
        /// <param name="tb"></param>
        /// <param name="i"></param>
        /// <returns></returns>
        private bool ValidateNumberBox(TextBox tb, out int i)
        {
            // A blank box counts as 0 and passes; text that is not an integer shows a message and
            // fails; int.TryParse also accepts negative values such as "-5".
            string s = tb.Text.Trim();
            i = 0; 

            if (string.IsNullOrEmpty(s))
            {
                i = 0;
            }
            else if (!int.TryParse(s, out i))
            {
                MessageBox.Show("Invalid number");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Validates a WinlogonLoginRuleViewModel and its representative data in the textboxes.
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        private bool ValidateModel(WinlogonLoginRuleViewModel model)
        {
            // The name, the name's uniqueness (only when creating) and then each number are
            // checked in turn, stopping at the first failure with a single message; the model is
            // written only after every check passes, so a failed validation leaves it unchanged.
            if (model != null)
            {
                // Validation
                string proposedRuleName = txtBoxRuleName.Text.Trim();
                int currentMaxPriority = 0;

                if (string.IsNullOrWhiteSpace(proposedRuleName))
                {
                    MessageBox.Show("The rule must have a name.", "Validation failed", MessageBoxButton.OK);
                    return false;
                }
                if (InputMode == ControlInputMode.CreatingNew)
                {
                    var rRepo = new WinlogonRuleRepository(_universe.RepositoryFactory);

                    if (rRepo.HasRuleWithName(proposedRuleName))
                    {
                        MessageBox.Show("The rule \"" + proposedRuleName + "\" already exists. Please select a different name.", "Validation failed", MessageBoxButton.OK);
                        return false;
                    }
                    // Only read in create mode; when editing, the existing priority is kept.
                    currentMaxPriority = rRepo.GetCurrentMaxPriority();
                }
               
                int triggerDays, triggerHours, triggerMins,
                    lockoutDays, lockoutHours, lockoutMins, permittedCount;

                if (!ValidateNumberBox(txtBoxTriggerDays, out triggerDays))
                {
                    return false;
                }
                if (!ValidateNumberBox(txtBoxTriggerHours, out triggerHours))
                {
                    return false;
                }
                if (!ValidateNumberBox(txtBoxTriggerMins, out triggerMins))
                {
                    return false;
                }
                if (!ValidateNumberBox(txtBoxLockoutDays, out lockoutDays))
                {
                    return false;
                }
                if (!ValidateNumberBox(txtBoxLockoutHours, out lockoutHours))
                {
                    return false;
                }
                if (!ValidateNumberBox(txtBoxLockoutMins, out lockoutMins))
                {
                    return false;
                }

                permittedCount = 0;
                if (!ValidateNumberBox(txtBoxTriggerCount, out permittedCount))
                {
                    return false;
                }

                // TimeSpan carries overflowing parts into larger units: 0 days, 0 hours, 90
                // minutes becomes 1 hour 30 minutes and is saved as 90 minutes.
                TimeSpan triggerTimeSpan = new TimeSpan(triggerDays, triggerHours, triggerMins, 0);
                TimeSpan lockoutTimeSpan = new TimeSpan(lockoutDays, lockoutHours, lockoutMins, 0);

                // TotalMinutes truncated to int matches the whole-minute values Save writes, so a
                // span that would be stored as 0 is rejected here.
                if ((int)triggerTimeSpan.TotalMinutes == 0)
                {
                    MessageBox.Show("The rule's \"triggering period\" must not be zero.");
                    return false;
                }
                if ((int)lockoutTimeSpan.TotalMinutes == 0)
                {
                    MessageBox.Show("The rule's \"lockout period\" must not be zero.");
                    return false;
                }
                // A blank count becomes 0 in ValidateNumberBox, so it is rejected here as well.
                if (permittedCount == 0)
                {
                    MessageBox.Show("The rule's \"permitted count\" must not be zero.");
                    return false;
                }

                model.LockoutTimeSpan = lockoutTimeSpan;
                model.TriggerTimeSpan = triggerTimeSpan;
                model.Name = proposedRuleName;
                // If the current maximum priority is 4, a new rule gets 5 and appears last in the
                // ordered list.
                model.Priority = InputMode == ControlInputMode.ViewingSelection ? model.Priority : currentMaxPriority + 1;
                model.TriggingCount = permittedCount;
                model.Accounts = txtBoxAccounts.Text;
                model.Domains = txtBoxDomains.Text;
                model.Enabled = checkBoxEnabled.IsChecked.GetValueOrDefault();

                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Builds the model, validates it, collects the logon types, writes through one delegate to
        /// either a new or an existing rule, publishes the change, confirms, and reloads with the
        /// saved rule selected and focused.
        /// </summary>
        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
      
            var model = GetCurrentModel();

            if (model == null)
            {
                return;
            }

            if (!ValidateModel(model))
            {
                return;
            }

            // The types come from the list box's current items, so the checkbox state shown there
            // is what gets stored.
            var logonTypeViewModels = lbLogonTypes.Items.OfType<LogonTypeViewModel>().ToArray();
            var logonTypesString = LogonTypeViewModel.GetDataStringFromTypes(logonTypeViewModels);

            var ruleRepo = new WinlogonRuleRepository(_universe.RepositoryFactory);

            // One delegate serves both create and edit, so both paths write the same fields;
            // durations are stored as truncated whole minutes.
            Action<WinlogonRule> savingAction = winlogonRule => {
                winlogonRule.RuleName = model.Name;
                winlogonRule.Enabled = model.Enabled;
                winlogonRule.Priority = model.Priority;
                winlogonRule.LockoutDurationMinutes = (int)model.LockoutTimeSpan.TotalMinutes;
                winlogonRule.TriggerDurationMinutes = (int)model.TriggerTimeSpan.TotalMinutes;
                winlogonRule.TriggerOccurances = model.TriggingCount;
                winlogonRule.Accounts = model.Accounts;
                winlogonRule.Domains = model.Domains;
                winlogonRule.LogonTypes = logonTypesString;
            };

            // For an edit this is the existing ID; for a new rule the model's ID is Guid.Empty, so
            // it is replaced by the ID CreateRule returns.
            Guid RuleID = model.ID; // will be used to show the rule we saved afterwards.

            if (InputMode == ControlInputMode.CreatingNew)
            {
                RuleID = ruleRepo.CreateRule(savingAction);
            }
            else if (InputMode == ControlInputMode.ViewingSelection)
            {
               ruleRepo.EditRule(model.ID, savingAction);
            }

            OnChange();

            // Show user it saved
            if (InputMode == ControlInputMode.CreatingNew)
            {
                MessageBox.Show("New rule created successfully.", "Saved", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            else
            {
                MessageBox.Show("Rule saved successfully.", "Saved", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            
            // After a creation the mode becomes ViewingSelection; reloading then selects RuleID,
            // which runs ShowDetails again.
            SetInputMode(ControlInputMode.ViewingSelection);
            LoadLoginRules(RuleID, true);
        }


       /// <summary>
       /// In create mode this returns a blank model with an empty ID; otherwise the selected item
       /// if it is a rule, and null for any other row, which makes Save return without doing
       /// anything.
       /// </summary>
       private WinlogonLoginRuleViewModel GetCurrentModel()
        {
            var newMode = InputMode == ControlInputMode.CreatingNew;
            WinlogonLoginRuleViewModel ret = newMode ? new WinlogonLoginRuleViewModel() { ID = Guid.Empty } : lbRules.SelectedItem as WinlogonLoginRuleViewModel;
            return ret;
        }

        /// <summary>
        /// Opens the logon types reference page through the shell's default handler for the
        /// address.
        /// </summary>
        private void buttonLogonTypesReference_Click(object sender, RoutedEventArgs e)
        {
            Process.Start("http://www.windows-security.org/content/logon-types");
        }
    }

    /// <summary>
    /// Shared base for the rows in the rule list, letting rule view models and the new-entry row
    /// live in one ObservableCollection; the protected constructor allows only derived classes to
    /// create rows.
    /// </summary>
    public abstract class WinlogonLoginFailRow
    {
        // This class has no parent DB type
        protected WinlogonLoginFailRow() { }
    }

}
