/*
 * Provides a WPF settings page for rules that react to repeated failures on named SMTP connectors:
 * it lists stored rules, edits one in a details grid and writes changes through
 * SMTPExchangeRuleRepository. The rule list is rebuilt from the repository after every change, and
 * a trailing SMTPNewEntryRow item lets the user start a new rule. Selecting a list item fills the
 * details grid and sets InputMode, which in turn decides which buttons and fields are enabled.
 * Saving first validates the form into a view model, then hands one callback to the repository for
 * both create and edit. Every write publishes a rules-changed event.
 */
using Obvilin.Client.LocalDatabase;
using Obvilin.Client.Repository;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace Obvilin.Client.Wpf.UserControls
{
    public partial class ucSMTPFail : SettingsControlWithUniverse
    {
        #region Model

        /// <summary>
        /// Holds the stored rules sorted by priority, followed by one SMTPNewEntryRow sentinel that
        /// is always the last item after a reload.
        /// </summary>
        private ObservableCollection<SMTPFailRow> LoginRules;
        /// <summary>
        /// Working copy of the selected rule's connectors; it is edited locally and only reaches
        /// the repository when the rule is saved.
        /// </summary>
        private ObservableCollection<SMTPConnectorViewModel> Connectors;

        #endregion

        #region Fields

        /// <summary>
        /// None, Create or Edit; it drives which buttons are enabled, whether the details grid is
        /// editable, and whether saving creates or edits a rule.
        /// </summary>
        Obvilin.ClientCommon.InputModes InputMode = Obvilin.ClientCommon.InputModes.None;
        private Universe _universe;

        #endregion

        #region ucSMTPFail

        public ucSMTPFail()
        {
            InitializeComponent();
        }

        #endregion

        #region SettingsControlWithUniverse

        internal override void SetUniverse(Universe universe)
        {
            _universe = universe;
        }

        #endregion

        #region Rule modification events

        private void OnChange()
        {
            // Publishes a rules-changed notification through the shared universe after each
            // repository write, so other parts of the client can react.
            _universe.ServiceEventsPublisher.SendEvent(new DetectorRulesChangedServiceEvent(StringResolver.GetString(2036229910)), false);
        }

        #endregion

        #region ProvideStatus

        public override void ProvideStatus()
        {
            OnLoad();
        }

        /// <summary>
        /// Both ProvideStatus and the Loaded event reach this method, so the connector collection
        /// is replaced and rebound each time, and the rule list is reloaded without selecting or
        /// focusing anything.
        /// </summary>
        private void OnLoad()
        {
            Connectors = new ObservableCollection<SMTPConnectorViewModel>();
            lbSMTPConnectors.ItemsSource = Connectors;
            
            LoadLoginRules(default(Guid?), false);
        }

        #endregion

        #region Events

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                OnLoad();
            }
            catch (Exception ex)
            {
                // Load failures are passed to the owning settings window rather than propagated,
                // so the page can still be shown.
                this.SettingsWindow.HandleLoadingError(this.GetType().Name, ex);
            }
        }

        /// <summary>
        /// One-shot handler: it unsubscribes itself once containers exist, because the selected
        /// ListBoxItem can only be focused after the generator has created it.
        /// </summary>
        private void lbRules_GiveFocus(object sender, EventArgs e)
        {
            if (lbRules.ItemContainerGenerator.Status == System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
            {
                lbRules.ItemContainerGenerator.StatusChanged -= lbRules_GiveFocus;

                if (lbRules.SelectedIndex > -1)
                {
                    ListBoxItem lbi = lbRules.ItemContainerGenerator.ContainerFromIndex(lbRules.SelectedIndex) as ListBoxItem;
                    if (lbi == null)
                        return;

                    lbi.Focus();
                }
            }
        }

        /// <summary>
        /// Rebuilds the rule list from the repository, reselects selectedRuleID if that rule still
        /// exists, refreshes the buttons and posts a summary status.
        /// </summary>
        private void LoadLoginRules(Guid? selectedRuleID, bool giveFocus = true)
        {
            if (LoginRules == null)
                LoginRules = new ObservableCollection<SMTPFailRow>();
            else
                LoginRules.Clear();

            var repo = new SMTPExchangeRuleRepository(_universe.RepositoryFactory);

            var storedRules = repo.GetAllRules().OrderBy(r => r.Priority).Select(sr => new SMTPRuleViewModel(sr));

            foreach (var rule in storedRules)
                LoginRules.Add(rule);

            // Enabled rules are counted before the sentinel row is added; the sentinel is not a
            // SMTPRuleViewModel, so OfType would exclude it either way.
            int activeRules = LoginRules.OfType<SMTPRuleViewModel>().Where(s => s.Enabled).Count();

            LoginRules.Add(SMTPNewEntryRow.Instance);

            var selectedRule = selectedRuleID.HasValue ? LoginRules.OfType<SMTPRuleViewModel>().FirstOrDefault(r => r.ID == selectedRuleID.Value) : null;

            // The focus handler is attached before ItemsSource is assigned so that it sees the
            // generator status change caused by the new binding.
            if (giveFocus)
                lbRules.ItemContainerGenerator.StatusChanged += lbRules_GiveFocus;
                
            lbRules.ItemsSource = LoginRules;
            lbRules.SelectedIndex = selectedRule == null ? -1 : LoginRules.IndexOf(selectedRule);
            
            EnableButtons();
            // Produces the status text, for example 0 enabled gives "No rules are enabled" in
            // gray, 1 gives "1 rule is enabled" and 3 gives "3 rules are enabled" in green.
            UpdateStatus(activeRules.ToString(), string.Format("{0} {1} {2} enabled", 
                activeRules > 0 ? activeRules.ToString() : "No",
                activeRules == 1 ? "rule" : "rules",
                activeRules == 1 ? "is" : "are"),
                activeRules > 0 ? Brushes.ForestGreen : Brushes.DimGray);
        }

        /// <summary>
        /// Runs on every selection change: the sentinel row switches to create mode, a rule
        /// switches to edit mode and fills the form, and no selection switches to None with an
        /// empty form.
        /// </summary>
        private void ShowDetails()
        {
            object selectedItem = lbRules.SelectedItem;

            if (selectedItem is SMTPNewEntryRow)
            {
                EnterCreateMode();
                return;
            }
            else
            {
                SMTPRuleViewModel model = lbRules.SelectedItem as SMTPRuleViewModel;

                SetInputMode(model == null ? Obvilin.ClientCommon.InputModes.None : Obvilin.ClientCommon.InputModes.Edit);

                EnableButtons();
                ClearDetails();

                if (model != null)
                {
                    Connectors.Clear();
                    foreach (var connector in model.SMTPConnectors.OrderBy(c => c.Name))
                        Connectors.Add(connector);                    

                    cbRuleEnabled.IsChecked = model.Enabled;
                    txtBoxRuleName.Text = model.Name;
                    // Time spans are split into whole days, hours and minutes, and seconds are not
                    // shown; for example, 1500 stored minutes appear as 1 day, 1 hour, 0 minutes.
                    txtBoxLockoutDays.Text = model.LockoutTimeSpan.Days.ToString();
                    txtBoxLockoutHours.Text = model.LockoutTimeSpan.Hours.ToString();
                    txtBoxLockoutMins.Text = model.LockoutTimeSpan.Minutes.ToString();
                    txtBoxTriggerCount.Text = model.TriggingCount.ToString();
                    txtBoxTriggerDays.Text = model.TriggerTimeSpan.Days.ToString();
                    txtBoxTriggerHours.Text = model.TriggerTimeSpan.Hours.ToString();
                    txtBoxTriggerMins.Text = model.TriggerTimeSpan.Minutes.ToString();
                }
            }
        }

        /// <summary>
        /// Cancel and Save are usable in any mode except None, and Delete is usable whenever a real
        /// rule is selected.
        /// </summary>
        private void EnableButtons()
        {
            bool isInputModeNone = InputMode == Obvilin.ClientCommon.InputModes.None;

            btnCancel.IsEnabled = !isInputModeNone;
            btnSave.IsEnabled = !isInputModeNone;

            SMTPRuleViewModel model = lbRules.SelectedItem as SMTPRuleViewModel;
            bool modelSelected = model != null;

            int selectedIndex = lbRules.SelectedIndex;
            // Counts only rules and leaves out the sentinel row, so the bounds below keep rules
            // from moving past it.
            int modelCount = lbRules.Items.OfType<SMTPRuleViewModel>().Count();

            // Moving needs at least two rules and a selected rule; for example, with three rules
            // at indexes 0 to 2, index 2 allows only Up and index 0 allows only Down.
            bool hasModels = modelCount <= 1 ? false : modelSelected;

            btnDown.IsEnabled = hasModels && selectedIndex < modelCount - 1;
            btnUp.IsEnabled = hasModels && selectedIndex > 0;

            btnDeleteRule.IsEnabled = modelSelected;
        }

        private void ClearDetails()
        {
            Connectors.Clear();

            cbRuleEnabled.IsChecked = false;
            txtBoxRuleName.Text = string.Empty;
            txtBoxLockoutDays.Text = string.Empty;
            txtBoxLockoutHours.Text = string.Empty;
            txtBoxLockoutMins.Text = string.Empty;
            txtBoxTriggerCount.Text = string.Empty;
            txtBoxTriggerDays.Text = string.Empty;
            txtBoxTriggerHours.Text = string.Empty;
            txtBoxTriggerMins.Text = string.Empty;
        }

        /// <summary>
        /// Swaps the priority of the selected rule with the rule above it in the repository, then
        /// reloads the list with the moved rule still selected and without taking focus.
        /// </summary>
        private void btnUp_Click(object sender, RoutedEventArgs e)
        {
            SMTPRuleViewModel selectedModel = lbRules.SelectedItem as SMTPRuleViewModel;

            int selectedIndex = lbRules.SelectedIndex;

            if (selectedIndex == 0)
                return;

            SMTPRuleViewModel upperModel = lbRules.Items[selectedIndex - 1] as SMTPRuleViewModel;

            if (selectedModel != null && upperModel != null)
            {
                SMTPExchangeRuleRepository repo = new SMTPExchangeRuleRepository(_universe.RepositoryFactory);
                repo.OrderingSwapPlaces(selectedModel.ID, upperModel.ID);
            }

            OnChange();
            LoadLoginRules(selectedModel.ID, false);
        }

        private void btnDown_Click(object sender, RoutedEventArgs e)
        {
            SMTPRuleViewModel selectedModel = lbRules.SelectedItem as SMTPRuleViewModel;

            int selectedIndex = lbRules.SelectedIndex;

            if (selectedIndex == lbRules.Items.Count - 1)
                return;

            SMTPRuleViewModel lowerModel = lbRules.Items[selectedIndex + 1] as SMTPRuleViewModel;

            // The swap only happens when both neighbours are rules, so the sentinel row below the
            // last rule is never swapped.
            if (selectedModel != null && lowerModel != null)
            {
                SMTPExchangeRuleRepository repo = new SMTPExchangeRuleRepository(_universe.RepositoryFactory);
                repo.OrderingSwapPlaces(selectedModel.ID, lowerModel.ID);
            }

            OnChange();
            LoadLoginRules(selectedModel.ID, false);
        }

        /// <summary>
        /// Removes the selected rule from the repository and reloads the list with nothing
        /// selected.
        /// </summary>
        private void btnDeleteRule_Click(object sender, RoutedEventArgs e)
        {
            SMTPRuleViewModel selectedModel = lbRules.SelectedItem as SMTPRuleViewModel;

            SMTPExchangeRuleRepository repo = new SMTPExchangeRuleRepository(_universe.RepositoryFactory);
            repo.RemoveRule(selectedModel.ID);
            OnChange();
            LoadLoginRules(default(Guid?));
        }

        private void btnNewRule_Click(object sender, RoutedEventArgs e)
        {
            EnterCreateMode();
        }

        /// <summary>
        /// Starts a new rule with preset numbers and the Enabled box ticked; the name stays empty,
        /// so validation fails until the user enters one.
        /// </summary>
        private void EnterCreateMode()
        {
            SetInputMode(Obvilin.ClientCommon.InputModes.Create);
            EnableButtons();
            ClearDetails();

            cbRuleEnabled.IsChecked = true;
            txtBoxLockoutDays.Text = "1";
            txtBoxLockoutHours.Text = "5";
            txtBoxLockoutMins.Text = "1";       
            txtBoxTriggerCount.Text = "5";
            txtBoxTriggerDays.Text = "1";
            txtBoxTriggerHours.Text = "3";
            txtBoxTriggerMins.Text = "1";
        }
        
        private void lbRules_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ShowDetails();
        }

        private void lbRules_MouseUp(object sender, MouseButtonEventArgs e)
        {            
        }

        /// <summary>
        /// Leaves the form and reloads from the repository, which discards unsaved field and
        /// connector edits.
        /// </summary>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            SetInputMode(Obvilin.ClientCommon.InputModes.None); 
            LoadLoginRules(default(Guid?));
        }

        private void SetInputMode(Obvilin.ClientCommon.InputModes newMode)
        {
            InputMode = newMode;
            labelCreating.Visibility = (newMode == Obvilin.ClientCommon.InputModes.Create) ? Visibility.Visible : Visibility.Collapsed;
            // The details grid can only be edited in Create or Edit mode.
            gridDetails.IsEnabled = newMode == Obvilin.ClientCommon.InputModes.None ? false : true;
        }
         
        /// <summary>
        /// Parses the form and writes the values into model; it returns false without a message on
        /// any bad field, and shows a message only for a duplicate name on create.
        /// </summary>
        private bool ValidateModel(SMTPRuleViewModel model)
        {
            if (model == null)
                return false;

            int newPriority = 0;

            string name = txtBoxRuleName.Text.Trim();
            if (string.IsNullOrEmpty(name))
                return false;
            else
            {
                // Name uniqueness and the next priority are checked only when creating a rule; in
                // edit mode a rule keeps both its name check skipped and its current priority.
                if (InputMode == Obvilin.ClientCommon.InputModes.Create)
                {
                    var repo = new SMTPExchangeRuleRepository(_universe.RepositoryFactory);

                    var res = repo.HasRuleWithName(name);
                    if (res)
                    {
                        MessageBox.Show("There is already a rule with the name " + name + ".\r\nPlease choose another name.", "Error", System.Windows.MessageBoxButton.OK);
                        return false;
                    }

                    newPriority = repo.GetCurrentMaxPriority();
                }
            }

            string activeDaysString = string.Empty;
            int activeDays = 0;
            int activeHours = 0;
            int activeMins = 0;

            // An empty day, hour or minute box counts as 0, but text that is not an integer
            // rejects the whole form.
            activeDaysString = txtBoxTriggerDays.Text.Trim();
            if (!string.IsNullOrEmpty(activeDaysString))
                if (!int.TryParse(activeDaysString, out activeDays))
                    return false;
            
            activeDaysString = txtBoxTriggerHours.Text.Trim();
            if (!string.IsNullOrEmpty(activeDaysString))
                if (!int.TryParse(activeDaysString, out activeHours))
                    return false;

            activeDaysString = txtBoxTriggerMins.Text.Trim();
            if (!string.IsNullOrEmpty(activeDaysString))
                if (!int.TryParse(activeDaysString, out activeMins))
                    return false;

            int lockoutDays = 0;
            int lockoutHours = 0;
            int lockoutMins = 0;
            
            activeDaysString = txtBoxLockoutDays.Text.Trim();
            if (!string.IsNullOrEmpty(activeDaysString))
                if (!int.TryParse(activeDaysString, out lockoutDays))
                    return false;
            
            activeDaysString = txtBoxLockoutHours.Text.Trim();
            if (!string.IsNullOrEmpty(activeDaysString))
                if (!int.TryParse(activeDaysString, out lockoutHours))
                    return false;

            activeDaysString = txtBoxLockoutMins.Text.Trim();
            if (!string.IsNullOrEmpty(activeDaysString))
                if (!int.TryParse(activeDaysString, out lockoutMins))
                    return false;
            
            int triggingCount = 0;
            // Unlike the time boxes, the trigger count has no empty-box default, so an empty box
            // fails parsing.
            if (!int.TryParse(txtBoxTriggerCount.Text.Trim(), out triggingCount))
                return false;

            TimeSpan duration = new TimeSpan(activeDays, activeHours, activeMins, 0);
            TimeSpan lockoutSpan = new TimeSpan(lockoutDays, lockoutHours, lockoutMins, 0);

            // Each span and the count must be non-zero; for example, trigger boxes of 0 days, 0
            // hours and 0 minutes reject the rule even if every field parsed.
            if (duration.TotalMinutes == 0 || lockoutSpan.TotalMinutes == 0 || triggingCount == 0)
                return false;

            model.LockoutTimeSpan = lockoutSpan;
            model.TriggerTimeSpan = duration;
            model.Name = name;

            // A new rule goes after the current highest priority; for example, if the maximum is
            // 4, the new rule gets priority 5.
            model.Priority = this.InputMode == Obvilin.ClientCommon.InputModes.Edit ? model.Priority : (newPriority + 1);

            model.TriggingCount = triggingCount;
            model.Enabled = cbRuleEnabled.IsChecked.GetValueOrDefault();

            return true;
        }

        /// <summary>
        /// Saves the form: it builds or picks the model, validates it, runs the shared callback
        /// through CreateRule or EditRule, announces the change, then reloads with the saved rule
        /// selected and the page left in edit mode.
        /// </summary>
        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            var model = GetCurrentModel();
            if (model == null)
                return;

            var modelIsValid = ValidateModel(model);
            if (!modelIsValid)
                return;

            var repo = new SMTPExchangeRuleRepository(_universe.RepositoryFactory);

            // The repository supplies the stored rule entity and, for edits, a list to collect
            // connectors for deletion; this callback copies the form into the entity and works out
            // which connectors to add and which to remove.
            Action<SMTPExchangeRule, List<SMTPExchangeConnector>> editingCallback = (smtpRule, connectorsToRemove) =>
            {
                smtpRule.RuleName = model.Name;
                smtpRule.Priority = model.Priority;
                // Spans are stored as whole minutes; the cast drops any seconds, which the form
                // cannot enter anyway.
                smtpRule.LockoutDurationMinutes = (int)model.LockoutTimeSpan.TotalMinutes;
                smtpRule.TriggerDurationMinutes = (int)model.TriggerTimeSpan.TotalMinutes;
                smtpRule.TriggerOccurances = model.TriggingCount;
                smtpRule.Enabled = model.Enabled;

                var oldConnectors = smtpRule.SMTPExchangeConnectors.ToDictionary(c => c.SMTPExchangeConnectorID);
                var allLocalConnectors = Connectors.ToDictionary(c => c.ID);

                foreach (var c in Connectors)
                {
                    // A local connector that matches a stored ID is kept as it is; any other local
                    // connector is added as a new entity with a freshly generated ID, not the ID
                    // it had locally.
                    if (oldConnectors.ContainsKey(c.ID) && c.ID != Guid.Empty)
                        continue;
                    var connector = new SMTPExchangeConnector { SMTPExchangeConnectorID = Guid.NewGuid(), ConnectorName = c.Name };
                    smtpRule.SMTPExchangeConnectors.Add(connector);
                }

                // Stored connectors whose IDs are no longer in the local list are handed back for
                // deletion; this is skipped when the repository passes no list.
                if (connectorsToRemove != null)
                {
                    foreach (var kvp in oldConnectors.Where(kvp => !allLocalConnectors.ContainsKey(kvp.Key)))
                        connectorsToRemove.Add(kvp.Value);
                }
            };

            // In edit mode this ID is the one reselected after reload; in create mode it is
            // replaced by the ID that CreateRule returns.
            var lastRuleID = model.ID;

            if (InputMode == Obvilin.ClientCommon.InputModes.Create)
            {
                lastRuleID = repo.CreateRule(editingCallback);
            }
            else if (InputMode == Obvilin.ClientCommon.InputModes.Edit)
            {
                repo.EditRule(model.ID, editingCallback);
            }

            OnChange();

            if (InputMode == Obvilin.ClientCommon.InputModes.Create)
                MessageBox.Show("Rule created", "Information", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
            else MessageBox.Show("Rule modified", "Information", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);

            SetInputMode(Obvilin.ClientCommon.InputModes.Edit);
            LoadLoginRules(lastRuleID);
        }

        /// <summary>
        /// In create mode this returns a fresh model with an empty ID; otherwise it returns the
        /// selected rule, or null when the sentinel row is selected or nothing is.
        /// </summary>
        private SMTPRuleViewModel GetCurrentModel()
        {
            SMTPRuleViewModel modelInList;

            if (InputMode == Obvilin.ClientCommon.InputModes.Create)
            {
                modelInList = new SMTPRuleViewModel { ID = Guid.Empty };
            }
            else
            {
                modelInList = lbRules.SelectedItem as SMTPRuleViewModel;
            }

            return modelInList;
        }

        private string GetTrimmedConnectorName()
        {
            return (this.textNewConnectorName.Text ?? string.Empty).Trim();
        }

        /// <summary>
        /// Adds a connector name typed by the user, rejecting names that already exist when
        /// compared case-insensitively, and rebuilds the collection so that it stays sorted by
        /// name.
        /// </summary>
        private void btnAddConnector_Click(object sender, RoutedEventArgs e)
        {
            var newName = this.GetTrimmedConnectorName();
            var lowerCaseName = newName.ToLowerInvariant();

            var existingNames = from cv in Connectors
                                select cv.Name.ToLowerInvariant();

            if (existingNames.Contains(lowerCaseName))
            {
                MessageBox.Show("The name must be unique.");
                return;
            }

            // The collection is copied, extended, cleared and refilled in sorted order because
            // ObservableCollection has no sort of its own.
            var newConnectorsList = Connectors.ToList();
            newConnectorsList.Add(new SMTPConnectorViewModel() { ID = Guid.NewGuid(), Name = newName });

            Connectors.Clear();
            foreach (var item in newConnectorsList.OrderBy(s => s.Name))
                Connectors.Add(item);
                

            this.textNewConnectorName.Text = string.Empty;

        }

        private void textNewConnectorName_TextInput(object sender, TextCompositionEventArgs e)
        {
        }

        private void textNewConnectorName_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
        }

        /// <summary>
        /// The Add button is enabled only while the trimmed name box holds some text, which is what
        /// keeps blank connector names out.
        /// </summary>
        private void textNewConnectorName_KeyUp(object sender, KeyEventArgs e)
        {
            var btnIsEnabled = !string.IsNullOrWhiteSpace(GetTrimmedConnectorName());

            this.btnAddConnector.IsEnabled = btnIsEnabled;
        }

        private void lbSMTPConnectors_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            this.btnRemoveConnector.IsEnabled = (this.lbSMTPConnectors.SelectedItem != null);
        }

        private void btnRemoveConnector_Click(object sender, RoutedEventArgs e)
        {
            SMTPConnectorViewModel toRemove = this.lbSMTPConnectors.SelectedItem as SMTPConnectorViewModel;
            // This changes only the local list; the stored connector is deleted when the rule is
            // saved.
            Connectors.Remove(toRemove);
        }

        #endregion
    }
}
