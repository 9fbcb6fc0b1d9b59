/*
 * Lets the user view, create, edit, delete and reorder SQL login-failure lockout rules that are
 * stored through SQLLogonRuleRepository. LoadLoginRules rebuilds the list box from the repository
 * in priority order, appends a "new entry" row, reselects a rule by ID and reports how many rules
 * are enabled. Selecting a row calls ShowDetails, which either fills the detail boxes for editing
 * or, for the new-entry row, switches to create mode. The shared InputMode field decides which
 * controls are enabled and whether Save creates or edits a rule. Each action that writes to the
 * repository then calls OnChange to publish a rules-changed event and reloads the list.
 */
using Obvilin.Client.LocalDatabase;
using Obvilin.Client.Repository;
using Obvilin.ClientCommon;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Obvilin.Client.Wpf.UserControls
{
    public partial class ucSQLLoginFail : SettingsControlWithUniverse
    {
        /// <summary>
        /// Holds the rows bound as the list box ItemsSource. After the first load the same instance
        /// is cleared and refilled rather than replaced.
        /// </summary>
        private ObservableCollection<SQLLoginFailRow> LoginRules;

        // Denotes the current mode that is being used.
        private InputModes InputMode = InputModes.None;

        // The universe provides access to client resources.
        private Universe _universe;

        public ucSQLLoginFail()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Ok, this is what gives the UserControl the MainApp (Universe).
        /// </summary>
        internal override void SetUniverse(Universe universe)
        {
            this._universe = universe;
        }

        /// <summary>
        /// Publishes a DetectorRulesChangedServiceEvent through the universe's publisher so other
        /// parts of the client learn that rules were swapped, removed, created or edited.
        /// </summary>
        private void OnChange()
        {
            _universe.ServiceEventsPublisher.SendEvent(new DetectorRulesChangedServiceEvent(global::StringResolver.GetString(2036229889)), false);
        }

        /// <summary>
        /// Reloads after the base status work, so the status line shows the current count of
        /// enabled rules.
        /// </summary>
        public override void ProvideStatus()
        {
            base.ProvideStatus();
            this.OnLoad();
        }

        /// <summary>
        /// Reloads with no selection and without requesting keyboard focus.
        /// </summary>
        private void OnLoad()
        {
            bool giveFocus = false;
            this.LoadLoginRules(null, giveFocus);
        }

        /// <summary>
        /// Load failures are handed to the settings window with this control's type name instead of
        /// propagating out of the Loaded event.
        /// </summary>
        private void UserControl_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                this.OnLoad();
            }
            catch (Exception ex)
            {
                base.SettingsWindow.HandleLoadingError(base.GetType().Name, ex);
            }
        }

        /// <summary>
        /// Runs from ItemContainerGenerator.StatusChanged when LoadLoginRules requested focus. It
        /// acts only once containers exist, then unsubscribes itself so it fires a single time per
        /// request.
        /// </summary>
        void lbRules_GiveFocus(object sender, EventArgs e)
        {
            if (lbRules.ItemContainerGenerator.Status == System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
            {
                lbRules.ItemContainerGenerator.StatusChanged -= new EventHandler(lbRules_GiveFocus);
                if (lbRules.SelectedIndex > -1)
                {
                    // The container can be null if none has been generated for that index, so
                    // focus is skipped in that case.
                    ListBoxItem gg = lbRules.ItemContainerGenerator.ContainerFromIndex(lbRules.SelectedIndex) as ListBoxItem;
                    if (gg == null)
                        return;
                    gg.Focus();
                }
            }
        }

        /// <summary>
        /// Rebuilds the list from the repository and reselects the rule with the given ID, if it is
        /// still present. A null ID, or an ID that no longer matches a rule, leaves the list with
        /// nothing selected.
        /// </summary>
        private void LoadLoginRules(Guid? selectedRuleID, bool giveFocus = true)
        {
            if (LoginRules == null)
                LoginRules = new ObservableCollection<SQLLoginFailRow>();
            else
                LoginRules.Clear();

            SQLLogonRuleRepository repo = new SQLLogonRuleRepository(_universe.RepositoryFactory);

            var rules = repo.GetAllRules().OrderBy(r => r.Priority).Select(slr =>
            {
                SQLLoginRuleViewModel newRow = new SQLLoginRuleViewModel();
                newRow.ID = slr.SQLLogonRuleID;
                newRow.Enabled = slr.Enabled;
                newRow.Accounts = slr.Accounts;
                // Durations are stored as whole minutes and turned into TimeSpans for display. For
                // example, 1500 minutes becomes 1 day, 1 hour and 0 minutes.
                newRow.LockoutTimeSpan = TimeSpan.FromMinutes(slr.LockoutDurationMinutes);
                newRow.TriggerTimeSpan = TimeSpan.FromMinutes(slr.TriggerDurationMinutes);
                newRow.TriggingCount = slr.TriggerOccurances;
                newRow.Name = slr.RuleName;
                newRow.Priority = slr.Priority;
                return newRow;
            });

            foreach (var rule in rules)
                LoginRules.Add(rule);

            // Counted before the new-entry row is appended. Only enabled rules are counted, so
            // three rules with one disabled give 2.
            int activeRulesCount = LoginRules.OfType<SQLLoginRuleViewModel>().Where(s => s.Enabled).Count();
            // The new-entry row always sits after every rule. Selecting it puts the form into
            // create mode.
            LoginRules.Add(SQLNewEntryRow.Instance);

            SQLLoginRuleViewModel selectedModel = selectedRuleID.HasValue ? LoginRules.OfType<SQLLoginRuleViewModel>().FirstOrDefault(r => r.ID == selectedRuleID.Value) : null;

            // Subscribing before ItemsSource is set lets the handler see the generator finish
            // producing containers for the new items.
            if (giveFocus)
                this.lbRules.ItemContainerGenerator.StatusChanged += new EventHandler(lbRules_GiveFocus);
            lbRules.ItemsSource = LoginRules;
            // Setting the index may raise the selection-changed handler. That handler calls
            // ShowDetails, which sets InputMode and fills the detail boxes.
            lbRules.SelectedIndex = selectedModel == null ? -1 : LoginRules.IndexOf(selectedModel);

            EnableButtons();

            // The status text and colour depend on the enabled count. A count above zero shows the
            // number in forest green, and zero uses a separate resource string in dim gray. The
            // singular or plural wording is chosen by whether the count is exactly 1.
            this.UpdateStatus(activeRulesCount.ToString(), String.Format(global::StringResolver.GetString(2036323464),
                activeRulesCount > 0 ? activeRulesCount.ToString() : global::StringResolver.GetString(2036239489),
                activeRulesCount == 1 ? global::StringResolver.GetString(2036236915) : global::StringResolver.GetString(2036210316),
                activeRulesCount == 1 ? global::StringResolver.GetString(2036329251) : global::StringResolver.GetString(2036329241)
                ), activeRulesCount > 0 ? System.Windows.Media.Brushes.ForestGreen : System.Windows.Media.Brushes.DimGray, null);
        }

        /// <summary>
        /// The new-entry row leads to create mode. A rule row leads to edit mode, and no selection
        /// sets the mode to None, which disables the detail grid.
        /// </summary>
        private void ShowDetails()
        {
            object item = lbRules.SelectedItem;

            if (item is SQLNewEntryRow)
            {
                EnterCreateMode();
                return;    
            }


            var selectedModel = item as SQLLoginRuleViewModel;
            bool rowSelected = selectedModel != null;

            this.SetInputMode(rowSelected ? InputModes.Edit : InputModes.None);
            EnableButtons();
            // Clearing before filling means that when nothing is selected the boxes stay empty and
            // the Enabled box stays checked.
            ClearDetails();
            if (selectedModel == null)
                return;

                txtBoxRuleName.Text = selectedModel.Name;
                txtBoxAccounts.Text = selectedModel.Accounts;
                // Each TimeSpan is split into its day, hour and minute parts. ValidateModel later
                // rebuilds the span from the same three boxes.
                txtBoxLockoutDays.Text = selectedModel.LockoutTimeSpan.Days.ToString();
                txtBoxLockoutHours.Text = selectedModel.LockoutTimeSpan.Hours.ToString();
                txtBoxLockoutMins.Text = selectedModel.LockoutTimeSpan.Minutes.ToString();
                txtBoxTriggerCount.Text = selectedModel.TriggingCount.ToString();
                txtBoxTriggerDays.Text = selectedModel.TriggerTimeSpan.Days.ToString();
                txtBoxTriggerHours.Text = selectedModel.TriggerTimeSpan.Hours.ToString();
                txtBoxTriggerMins.Text = selectedModel.TriggerTimeSpan.Minutes.ToString();
                checkBoxEnabled.IsChecked = selectedModel.Enabled;
        }

        /// <summary>
        /// Save and Cancel are enabled whenever the mode is not None. The move and delete buttons
        /// depend on which rule is selected.
        /// </summary>
        private void EnableButtons()
        {
            bool invertedEnable = this.InputMode != InputModes.None;
            this.btnCancel.IsEnabled = invertedEnable;
            this.btnSave.IsEnabled = invertedEnable;

            var selectedModel = lbRules.SelectedItem as SQLLoginRuleViewModel;
            bool rowSelected = selectedModel != null;
            int indexToEvaluate = lbRules.SelectedIndex;
            // Counts only rule rows, leaving out the new-entry row. With three rules the list has
            // four items but lbCount is 3, so selecting index 2 disables Down and enables Up, and
            // selecting index 0 does the reverse.
            int lbCount = lbRules.Items.OfType<SQLLoginRuleViewModel>().Count();
            bool multipleRulesPresent = lbCount > 1 && rowSelected;
            bool downButtonEnable = multipleRulesPresent && indexToEvaluate < lbCount - 1;
            bool upButtonEnable = multipleRulesPresent && indexToEvaluate > 0;

            btnDown.IsEnabled = downButtonEnable;
            btnUp.IsEnabled = upButtonEnable;

            btnDeleteRule.IsEnabled = rowSelected;
        }

        private void ClearDetails()
        {
            txtBoxRuleName.Text = string.Empty;
            txtBoxAccounts.Text = string.Empty;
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
        /// Swaps the selected rule's priority with the rule just above it, then reloads and
        /// reselects the same rule, so the selection follows the moved row.
        /// </summary>
        private void btnUp_Click(object sender, RoutedEventArgs e)
        {
            var selectedModel = lbRules.SelectedItem as SQLLoginRuleViewModel;
            int selectedIndex = lbRules.SelectedIndex;

            if (selectedIndex == 0)
                return;

            // The cast yields null for any row that is not a rule. In that case no swap is made,
            // although the event and the reload still happen.
            var switchingModel = (lbRules.Items[selectedIndex - 1] as SQLLoginRuleViewModel);
            if (selectedModel != null && switchingModel != null)
            {
                SQLLogonRuleRepository repo = new SQLLogonRuleRepository(_universe.RepositoryFactory);
                repo.OrderingSwapPlaces(selectedModel.ID, switchingModel.ID);
            }

            OnChange();

            bool giveFocus = false;
            LoadLoginRules(selectedModel.ID, giveFocus);
        }

        /// <summary>
        /// Mirrors btnUp_Click with the next row. When the last rule is selected the next item is
        /// the new-entry row, so the cast gives null and no swap takes place.
        /// </summary>
        private void btnDown_Click(object sender, RoutedEventArgs e)
        {
            var selectedModel = lbRules.SelectedItem as SQLLoginRuleViewModel;
            int selectedIndex = lbRules.SelectedIndex;

            if (selectedIndex == lbRules.Items.Count - 1)
                return;

            var switchingModel = (lbRules.Items[selectedIndex + 1] as SQLLoginRuleViewModel);
            if (selectedModel != null && switchingModel != null)
            {
                SQLLogonRuleRepository repo = new SQLLogonRuleRepository(_universe.RepositoryFactory);
                repo.OrderingSwapPlaces(selectedModel.ID, switchingModel.ID);
            }

            OnChange();

            bool giveFocus = false;
            LoadLoginRules(selectedModel.ID, giveFocus);
        }

        /// <summary>
        /// Deletes the selected rule, then reloads with no selection and asks for focus.
        /// </summary>
        private void btnDeleteRule_Click(object sender, RoutedEventArgs e)
        {
            var model = lbRules.SelectedItem as SQLLoginRuleViewModel;
            SQLLogonRuleRepository repo = new SQLLogonRuleRepository(_universe.RepositoryFactory);
            repo.RemoveRule(model.ID);
            OnChange();
            bool giveFocus = true;
            LoadLoginRules(null, giveFocus);
        }

        private void btnNewRule_Click(object sender, RoutedEventArgs e)
        {
            this.EnterCreateMode();
        }

        /// <summary>
        /// Switches to create mode and then fills the duration and count boxes with default values
        /// taken from resource strings. The name and accounts boxes stay empty.
        /// </summary>
        private void EnterCreateMode()
        {
            SetInputMode(InputModes.Create);

            EnableButtons();
            ClearDetails();

            txtBoxLockoutDays.Text = global::StringResolver.GetString(2036329258);
            txtBoxLockoutHours.Text = global::StringResolver.GetString(2036329266);
            txtBoxLockoutMins.Text = global::StringResolver.GetString(2036329258);
            txtBoxTriggerCount.Text = global::StringResolver.GetString(2036329285);
            txtBoxTriggerDays.Text = global::StringResolver.GetString(2036329258);
            txtBoxTriggerHours.Text = global::StringResolver.GetString(2036329293);
            txtBoxTriggerMins.Text = global::StringResolver.GetString(2036329258);

            checkBoxEnabled.IsChecked = true;
        }

        private void lbRules_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            this.ShowDetails();
        }

        private void lbRules_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {

        }

        /// <summary>
        /// Drops any unsaved edits by leaving input mode and reloading from the repository with
        /// nothing selected.
        /// </summary>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Guid? newSelectedGuid = null;
            this.SetInputMode(InputModes.None);
            LoadLoginRules(newSelectedGuid);
        }

        /// <summary>
        /// Sets the mode and updates the matching UI. The creating label shows only in Create, and
        /// the detail grid is disabled only in None.
        /// </summary>
        private void SetInputMode(InputModes newMode)
        {
            InputMode = newMode;
            this.labelCreating.Visibility = (newMode == InputModes.Create) ? Visibility.Visible : Visibility.Collapsed;
            this.gridDetails.IsEnabled = !(newMode == InputModes.None);
        }

        /// <summary>
        /// An empty or whitespace-only box is valid and yields 0. Text that int.TryParse rejects
        /// shows a message and returns false.
        /// </summary>
        private bool ValidateNumberBox(TextBox tb, out int i)
        {
            string text = tb.Text.Trim();
            i = 0;
            if(string.IsNullOrEmpty(text))
            {
                return true;
            }
            else if(int.TryParse(text, out i))
            {
                return true;
            }
            else
            {
                MessageBox.Show(global::StringResolver.GetString(2036323523));
                return false;
            }
        }

        /// <summary>
        /// Reads the detail boxes and, only if every check passes, writes the values into the
        /// model. On the first failure it shows a message and returns false, leaving the model
        /// unchanged.
        /// </summary>
        private bool ValidateModel(SQLLoginRuleViewModel model)
        {
            if (model == null)
                return false;

            int currentMaxOrdering = 0;
            // First, some validation.
            string ruleName = txtBoxRuleName.Text.Trim();
            if (string.IsNullOrEmpty(ruleName))
            {
                MessageBox.Show(global::StringResolver.GetString(2036323608),global::StringResolver.GetString(2036323650),MessageBoxButton.OK);
                return false;
            }
            
            // Checking for a duplicate name happens only when creating. An edit may keep its name
            // without matching itself.
            if (InputMode == InputModes.Create)
            {
                SQLLogonRuleRepository repo = new SQLLogonRuleRepository(_universe.RepositoryFactory);
                bool hasRuleWithGivenName = repo.HasRuleWithName(ruleName);
                if (hasRuleWithGivenName)
                {
                    MessageBox.Show(global::StringResolver.GetString(2036329301) + ruleName + global::StringResolver.GetString(2036329316),global::StringResolver.GetString(2036329385), MessageBoxButton.OK);
                    return false;
                }

                // A new rule gets the current maximum priority plus one. For example, a maximum of
                // 4 gives priority 5, which sorts it last.
                currentMaxOrdering = repo.GetCurrentMaxPriority();
            }

            int triggerDaysOut = 0;
            int triggertHoursOut = 0;
            int triggerMinsOut = 0;

            if (!ValidateNumberBox(txtBoxTriggerDays, out triggerDaysOut))
                return false;
            if (!ValidateNumberBox(txtBoxTriggerHours, out triggertHoursOut))
                return false;
            if (!ValidateNumberBox(txtBoxTriggerMins, out triggerMinsOut))
                return false;

            int lockoutDaysOut = 0;
            int lockoutHoursOut = 0;
            int lockoutMinsOut = 0;

            if (!ValidateNumberBox(txtBoxLockoutDays, out lockoutDaysOut))
                return false;
            if (!ValidateNumberBox(txtBoxLockoutHours, out lockoutHoursOut))
                return false;
            if (!ValidateNumberBox(txtBoxLockoutMins, out lockoutMinsOut))
                return false;

            int triggingCountOut = 0;
            if (!ValidateNumberBox(txtBoxTriggerCount, out triggingCountOut))
                return false;

            // Each span is built from its day, hour and minute boxes. For example, 0 days, 2 hours
            // and 30 minutes gives 150 total minutes.
            TimeSpan triggerSpanOut = new TimeSpan(triggerDaysOut, triggertHoursOut, triggerMinsOut, 0);
            TimeSpan lockoutTimeSpanOut = new TimeSpan(lockoutDaysOut, lockoutHoursOut, lockoutMinsOut, 0);
            // The checks apply to the total, not to each box. Three empty boxes give zero minutes
            // and are rejected.
            if ((int)triggerSpanOut.TotalMinutes == 0)
            {
                MessageBox.Show(global::StringResolver.GetString(2036323681));
                return false;
            }

            if ((int)lockoutTimeSpanOut.TotalMinutes == 0)
            {
                MessageBox.Show(global::StringResolver.GetString(2036323730));
                return false;
            }

            if (triggingCountOut == 0)
            {
                MessageBox.Show(global::StringResolver.GetString(2036323785));
                return false;
            }

            model.LockoutTimeSpan = lockoutTimeSpanOut;
            model.TriggerTimeSpan = triggerSpanOut;
            model.Name = ruleName; // Rule name
            // An edited rule keeps its existing priority, so saving never reorders it.
            model.Priority = (InputMode == InputModes.Edit) ? model.Priority : currentMaxOrdering+1;
            model.TriggingCount = triggingCountOut;
            model.Accounts = txtBoxAccounts.Text; // Accounts, no validation.
            model.Enabled = checkBoxEnabled.IsChecked.GetValueOrDefault();
            return true;
        }

        /// <summary>
        /// Gets the model, validates it and writes it through the repository. Afterwards it
        /// publishes the change, confirms to the user and reloads with the saved rule selected.
        /// </summary>
        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            var model = GetCurrentModel();
            if (model == null)
                return;

            bool bValidated = this.ValidateModel(model);

            if (!bValidated)
                return;

            SQLLogonRuleRepository repo = new SQLLogonRuleRepository(_universe.RepositoryFactory);
            // The repository applies this action to the stored entity, both when creating and when
            // editing. Spans are cut back to whole minutes; for example, 1 day and 2 hours is
            // stored as 1560.
            var editValues = new Action<SQLLogonRule>(sqlLogonRule =>
            {
                sqlLogonRule.RuleName = model.Name;
                sqlLogonRule.Enabled = model.Enabled;
                sqlLogonRule.Priority = model.Priority;
                sqlLogonRule.LockoutDurationMinutes = (int)model.LockoutTimeSpan.TotalMinutes;
                sqlLogonRule.TriggerDurationMinutes = (int)model.TriggerTimeSpan.TotalMinutes;
                sqlLogonRule.TriggerOccurances = model.TriggingCount;
                sqlLogonRule.Accounts = model.Accounts;
            });

            Guid newSelectedGuid = model.ID;
            if (InputMode == InputModes.Create)
            {
                // A created rule's ID comes from the repository, not from the model, and is used
                // to reselect the new row.
                newSelectedGuid = repo.CreateRule(editValues);
            }
            else if (InputMode == InputModes.Edit)
            {
                repo.EditRule(model.ID, editValues);
            }

            this.OnChange();

            if (InputMode == InputModes.Create)
                MessageBox.Show(global::StringResolver.GetString(2036329403),global::StringResolver.GetString(2036329433), MessageBoxButton.OK, MessageBoxImage.Information);
            else
                MessageBox.Show(global::StringResolver.GetString(2036329448),global::StringResolver.GetString(2036323336), MessageBoxButton.OK, MessageBoxImage.Information);

            // Set before the reload, so the form stays in edit mode on the saved rule when it is
            // reselected.
            SetInputMode(InputModes.Edit);
            LoadLoginRules(newSelectedGuid);
        }

        /// <summary>
        /// In create mode this returns a fresh model whose ID is Guid.Empty. Otherwise it returns
        /// the selected row, or null if that row is not a rule.
        /// </summary>
        private SQLLoginRuleViewModel GetCurrentModel()
        {
            // This gets the model from the UI...
            SQLLoginRuleViewModel model;
            if (InputMode == InputModes.Create)
            {
                model = new SQLLoginRuleViewModel();
                model.ID = Guid.Empty;
            }
            else
            {
                model = lbRules.SelectedItem as SQLLoginRuleViewModel;
            }
            return model;
        }
    }
}
