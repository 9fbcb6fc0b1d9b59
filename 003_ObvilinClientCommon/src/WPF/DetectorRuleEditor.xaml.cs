/*
 * Shows the detector rules held by a host-supplied repository as a list sorted by priority, and
 * edits them in a details panel. It can edit the selected rule, create a new one from a trailing
 * placeholder row, move rules up or down, and delete them. InputMode (Read, Edit or Create)
 * decides which buttons are live, whether the details grid is enabled, and whether Save creates or
 * edits. An optional scope-editing control, with the adapter in the detector metadata, adds
 * detector-specific settings to every rule it shows or saves. SetContract must run before anything
 * that reads RuleRepository. After each repository change, OnChange announces the change and
 * LoadLoginRules rebuilds the list, the selection and the status bar.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Media;
using Obvilin.Client.Wpf;
using System.Collections.ObjectModel;
using System.Reactive.Linq;
using Obvilin.ProviderInterface;
using Obvilin.ClientCommon.Core;
using static Obvilin.ClientCommon.Core.AllKnownDetectors;
using Obvilin.Client;
using Obvilin.ClientCommon.WPF.Resources;
using Obvilin.Client.Common;

namespace Obvilin.ClientCommon.WPF
{
    /// <summary>
    /// Interaction logic for DetectorRuleEditor.xaml
    /// </summary>
    public partial class DetectorRuleEditor : UserControl
    {
        /// <summary>
        /// Read disables the details grid, Edit works on the selected existing rule, and Create
        /// builds a new one. Save and ValidateModel branch on this value.
        /// </summary>
        private InputModes InputMode = InputModes.Read;
        /// <summary>
        /// Set only by SetContract. RuleRepository dereferences it, so loading before SetContract
        /// throws a NullReferenceException.
        /// </summary>
        private IContract _contract;
        /// <summary>
        /// Filled by ShowDetails from the selected view model, and handed through the metadata
        /// adapter to the scope editor.
        /// </summary>
        private IDetectorRule _currentlyEditingRule;

        /// <summary>
        /// True only when the detector type is exactly "CountryMeta". It selects the placeholder
        /// row variant, the explanation text and the fixed trigger values applied on save.
        /// </summary>
        private bool _isCountryMetaRules;
        /// <summary>
        /// Result of the last TriggerValidation: null when the scope editor reported nothing.
        /// ValidateModel refuses to save while it holds any message.
        /// </summary>
        private string[] _previousScopeValidationErrors;
        private string _detectorType;
        private string _observationType;
        /// <summary>
        /// Passed to every ToEditingRule conversion and to each DetectorRule built on save.
        /// </summary>
        private IEnumerable<DetectorExtraFieldInfo> _fields;
        /// <summary>
        /// Null when no scope editor was attached; every scope-related step checks for that and is
        /// skipped.
        /// </summary>
        private IRuleScopeEditingUserControlNonSpecific _ruleScopeEditing;
        /// <summary>
        /// Its Adapter converts rules to the scope editor's form (ReadBackRule) and back
        /// (ToIDetectorRule); its UsageWarning feeds the warning label.
        /// </summary>
        private DetectorMetadata _metadata;
        /// <summary>
        /// Supplies the localized text for the delete confirmation.
        /// </summary>
        private readonly UIStringsHelper _uiStrings = new UIStringsHelper(
            WPFResources.ResourceManager,
            System.Reflection.Assembly.GetExecutingAssembly());

        public DetectorRuleEditor()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Services the host gives this control: the repository, a way to announce changes, a
        /// stream of change notifications, and the settings window for status and errors.
        /// </summary>
        internal interface IContract
        {
            IRuleRepository RuleRepository { get; }
            void AnnounceChange();
            IObservable<bool> ChangesObservable { get; }
            ISettingsControl SettingsControl { get; }
        }

        /// <summary>
        /// Read-only repositories get the editing and cancel/save rows collapsed to zero height.
        /// The control then reloads on every change notification and loads once right away through
        /// Ready.
        /// </summary>
        internal void SetContract(IContract contract)
        {
            _contract = contract;
            this.EditingEnabled = contract.RuleRepository.SupportsEditing;
            if (!EditingEnabled)
            {
                this.editingControlRowDefinition.Height = new GridLength(0);
                this.cancelSaveRowDefinition.Height = new GridLength(0);
            }

            // ObserveOnDispatcher moves the reload onto the UI thread, because LoadLoginRules
            // touches controls and must not run on whatever thread raised the notification.
            contract.ChangesObservable.ObserveOnDispatcher().Subscribe((_) =>
            {
                bool giveFocus = false;
                LoadLoginRules(null, giveFocus: giveFocus);
            });

            Ready();
        }

        /// <summary>
        /// When true, LoadLoginRules asks AuditEventVerifier about the audit policy to pick the
        /// warning panel's visibility and the status colour.
        /// </summary>
        public bool CheckAuditValidity { get; set; }

        /// <summary>
        /// Registered read-only, so outside code cannot set EditingEnabled; only this class and
        /// derived classes can, through the key in the protected setter.
        /// </summary>
        private static readonly DependencyPropertyKey EditingEnabledPropertyKey =
            DependencyProperty.RegisterReadOnly(
                "EditingEnabled",
                typeof (bool),
                typeof (DetectorRuleEditor),
                new UIPropertyMetadata(false));

        public static readonly DependencyProperty EditingEnabledProperty = EditingEnabledPropertyKey.DependencyProperty;
        public bool EditingEnabled
        {
            get { return (bool) GetValue(EditingEnabledProperty); }
            // Besides storing the value, it tells an already attached scope editor its read-only
            // state, which is the inverse of EditingEnabled.
            protected set
            {
                SetValue(EditingEnabledPropertyKey, value);
                if (_ruleScopeEditing != null)
                {
                    _ruleScopeEditing.ReadOnlyStateChanged(!EditingEnabled);
                }
            }
        }

        /// <summary>
        /// Item source of lbRules: one view model per repository rule, in priority order, plus the
        /// placeholder row when editing is enabled.
        /// </summary>
        private ObservableCollection<DetectorRuleEditorRow> LoginRules = new ObservableCollection<DetectorRuleEditorRow>();

        private IRuleRepository RuleRepository { get { return _contract.RuleRepository; } }

        private void OnChange()
        {
            _contract.AnnounceChange();
        }

        private void OnLoad()
        {
            var giveFocus = false;
            LoadLoginRules(null, giveFocus: giveFocus);
        }

        /// <summary>
        /// Load failures are passed to the host's HandleException together with the class name
        /// instead of being thrown to the caller.
        /// </summary>
        public void Ready()
        {
            try
            {
                OnLoad();
            }
            catch (Exception e)
            {
                _contract.SettingsControl.HandleException(this.GetType().Name, e);
            }
        }

        void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            bool isInDesigner = System.ComponentModel.DesignerProperties.GetIsInDesignMode(this);
            if (isInDesigner) return;
        }

        /// <summary>
        /// Hooked to ItemContainerGenerator.StatusChanged. ContainerFromIndex only returns a
        /// ListBoxItem once containers exist, so the handler waits for ContainersGenerated. It then
        /// unhooks itself, so it acts once per request, and focuses the selected row if there is
        /// one.
        /// </summary>
        private void lbRules_GiveFocus(object sender, EventArgs e)
        {
            if (lbRules.ItemContainerGenerator.Status == System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
            {
                this.lbRules.ItemContainerGenerator.StatusChanged -= this.lbRules_GiveFocus;
                if (lbRules.SelectedIndex > -1)
                {
                    var lbi = lbRules.ItemContainerGenerator.ContainerFromIndex(lbRules.SelectedIndex) as ListBoxItem;
                    if (lbi == null) return;
                    lbi.Focus();
                }
            }
        }

        /// <summary>
        /// Rebuilds everything from the repository on every call rather than patching the list.
        /// selectedRuleID chooses the row to reselect, and giveFocus asks for keyboard focus on it
        /// once rows are generated.
        /// </summary>
        private void LoadLoginRules(Guid? selectedRuleID, bool giveFocus = true)
        {
            LoginRules.Clear();
            var engine = RuleRepository;
            // GetAllRules yields pairs of ID and rule. Sorting by Priority makes list order match
            // priority, which the up and down buttons rely on when they swap neighbouring rows.
            IEnumerable<DetectorRuleEditorRuleViewModel> engineModels =
                from r in engine.GetAllRules()
                orderby r.Item2.Priority
                select new DetectorRuleEditorRuleViewModel
            {
                ID = r.Item1,
                Enabled = r.Item2.IsEnabled,
                LockoutTimeSpan = r.Item2.LockoutDuration,
                TriggerTimeSpan = r.Item2.TriggerWindow,
                TriggingCount = r.Item2.OccurrencesCount,
                Name = r.Item2.Name,
                Priority = r.Item2.Priority,
                Criteria = r.Item2.Criteria,
                OriginalRule = r.Item2,
            };

            foreach (var engineModel in engineModels)
            {
                this.LoginRules.Add(engineModel);
            }

            // Counts enabled rules only; OfType leaves out the placeholder row. The count drives
            // the status text and colour.
            var countEnabled = (from s in LoginRules.OfType<DetectorRuleEditorRuleViewModel>()
                                where s.Enabled
                                select 0).Count();

            // The placeholder goes last. Selecting it sends ShowDetails into create mode.
            if (EditingEnabled)
            {
                this.LoginRules.Add(_isCountryMetaRules ? DetectorRuleEditorNewEntryRow.InstanceRule : DetectorRuleEditorNewEntryRow.InstanceLoginRule);
            }

            // Finds the row by ID. A null ID or one no longer in the repository leaves
            // selectedItem null, which gives SelectedIndex -1.
            var selectedItem = selectedRuleID != null
                ? (from r in this.LoginRules.OfType<DetectorRuleEditorRuleViewModel>()
                   where r.ID == selectedRuleID.Value
                   select r).FirstOrDefault()
                : null;

            // Subscribed before ItemsSource is set so the handler sees container generation finish
            // for the new items.
            if (giveFocus)
            {
                this.lbRules.ItemContainerGenerator.StatusChanged += this.lbRules_GiveFocus;
            }
            this.lbRules.ItemsSource = this.LoginRules;
            // Changing the selection raises SelectionChanged, which runs ShowDetails and so sets
            // the input mode from the newly selected row.
            this.lbRules.SelectedIndex = (selectedItem == null)
                ? -1
                : LoginRules.IndexOf(selectedItem);
            this.EnableButtons();

            // With audit checking on, the panel is shown only when IsFailureDefinitelyNotSet is
            // true. In that case this flag is false and the status colour below turns crimson.
            // With checking off, the flag is true and the panel stays hidden.
            bool isMisconfiguredSituation;
            if (this.CheckAuditValidity)
            {
                isMisconfiguredSituation = !AuditEventVerifier.IsFailureDefinitelyNotSet;
                this.misconfiguredPanel.Visibility = isMisconfiguredSituation ? Visibility.Collapsed : Visibility.Visible;   
            }
            else
            {
                isMisconfiguredSituation = true;
                this.misconfiguredPanel.Visibility = Visibility.Collapsed;
            }

            // Looks up the detector by the repository's type name, only to get the friendly name
            // used in the status text.
            var detectorType = AllKnownDetectors.GetDetectorByName(_contract.RuleRepository.DetectorType);
            string detectorFriendlyName = detectorType.FriendlyName;
            // With 3 enabled rules the format receives "3", "s", "are". With 1 it receives "1",
            // "", "is". With 0 it receives "No", "s", "are". Colour: dim grey when no rule is
            // enabled, forest green when rules are enabled and the flag above is true, crimson
            // otherwise.
            _contract.SettingsControl.UpdateStatus(countEnabled.ToString(), 
                string.Format(CommonStrings.DetectorRuleEditor_StatusBarTextRuleCount_1Number2Rule3Rules4Found, 
                    countEnabled > 0 ? countEnabled.ToString() : "No", 
                    countEnabled == 1 ? "" : "s",
                    countEnabled == 1 ? "is" : "are",
                    detectorFriendlyName),
                                    countEnabled > 0 ? (isMisconfiguredSituation ? Brushes.ForestGreen : Brushes.Crimson) : Brushes.DimGray,
                                    null);
        }

        /// <summary>
        /// Bindable copy of the rule name as typed during create mode; txtBoxRuleName_TextChanged
        /// and SetInputMode keep it updated.
        /// </summary>
        public string BeingCreatedName
        {
            get { return (string) GetValue(BeingCreatedNameProperty); }
            set { SetValue(BeingCreatedNameProperty, value); }
        }
        public static readonly DependencyProperty BeingCreatedNameProperty =
            DependencyProperty.Register("BeingCreatedName", typeof(string), typeof(DetectorRuleEditor), new PropertyMetadata(null));

        /// <summary>
        /// The setter keeps IsBeingCreatedNonEmpty in step. Like any WPF wrapper, it only runs when
        /// code assigns the CLR property, not when a binding writes the dependency property
        /// directly.
        /// </summary>
        public bool IsBeingCreatedEmpty
        {
            get
            {
                return (bool)GetValue(IsBeingCreatedEmptyProperty);
            }
            set
            {
                SetValue(IsBeingCreatedEmptyProperty, value);
                IsBeingCreatedNonEmpty = IsBeingCreated && (!IsBeingCreatedEmpty);
            }
        }
        public static readonly DependencyProperty IsBeingCreatedEmptyProperty =
            DependencyProperty.Register("IsBeingCreatedEmpty", typeof(bool), typeof(DetectorRuleEditor), new PropertyMetadata(false));

        /// <summary>
        /// Its setter recomputes IsBeingCreatedNonEmpty the same way, so whichever of the two flags
        /// changes last, the derived value stays current.
        /// </summary>
        public bool IsBeingCreated
        {
            get
            {
                return (bool)GetValue(IsBeingCreatedProperty);
            }
            set
            {
                SetValue(IsBeingCreatedProperty, value);
                IsBeingCreatedNonEmpty = IsBeingCreated && (!IsBeingCreatedEmpty);
            }
        }
        public static readonly DependencyProperty IsBeingCreatedProperty =
            DependencyProperty.Register("IsBeingCreated", typeof(bool), typeof(DetectorRuleEditor), new PropertyMetadata(false));

        /// <summary>
        /// Derived flag, IsBeingCreated &amp;&amp; !IsBeingCreatedEmpty. In create mode with the
        /// name "x" it is true; in create mode with a blank name, or in any other mode, it is
        /// false.
        /// </summary>
        public bool IsBeingCreatedNonEmpty
        {
            get
            {
                return (bool)GetValue(IsBeingCreatedNonEmptyProperty);
            }
            set
            {
                SetValue(IsBeingCreatedNonEmptyProperty, value);
            }
        }
        public static readonly DependencyProperty IsBeingCreatedNonEmptyProperty =
            DependencyProperty.Register("IsBeingCreatedNonEmpty", typeof(bool), typeof(DetectorRuleEditor), new PropertyMetadata(false));

        /// <summary>
        /// Stores the observation type and extra fields that every view-model conversion and every
        /// saved DetectorRule uses, so it must run before rules are shown or saved. It also sets
        /// the explanation label.
        /// </summary>
        public void SetDetectorInfo(string detectorType, string observationType, string friendlyName, IEnumerable<DetectorExtraFieldInfo> fields)
        {
            this._detectorType = detectorType;
            this._observationType = observationType;
            this._fields = fields;
            this._isCountryMetaRules = detectorType == "CountryMeta";
            if (_isCountryMetaRules)
            {
                // special case
                this.labelExplainText.Content = CommonStrings.DetectorRuleEditor_Text_LabelExplainText_CountryMeta;
            }
            else
            {
                // The explanation is two resource fragments with the detector's friendly name
                // placed between them.
                this.labelExplainText.Content = CommonStrings.DetectorRuleEditor_Text_LabelExplainText_Detector1 + (friendlyName) + CommonStrings.DetectorRuleEditor_Text_LabelExplainText_Detector2;
            }
        }

        /// <summary>
        /// Selecting the placeholder enters create mode, selecting a rule enters Edit, and no
        /// selection returns to Read with empty fields.
        /// </summary>
        private void ShowDetails()
        {
            object rule = this.lbRules.SelectedItem;
            if (rule is DetectorRuleEditorNewEntryRow)
            {
                EnterCreateMode();
                return;
            }
            DetectorRuleEditorRuleViewModel current = this.lbRules.SelectedItem as DetectorRuleEditorRuleViewModel;

            // The mode is set before EnableButtons because the Save and Cancel buttons depend on
            // it.
            SetInputMode((current == null) ? InputModes.Read : InputModes.Edit);
            EnableButtons();
            // ClearDetails also gives the scope editor a null rule; for a real selection, the
            // UpdateUIForRule call below replaces that.
            ClearDetails();
            if (current == null) return;

            _currentlyEditingRule = current.ToEditingRule(_observationType, _fields);

            if (_ruleScopeEditing != null)
            {
                // Despite the name, this holds every listed rule except the current one, both
                // above and below it, each converted through the adapter. The scope editor sees
                // them alongside the selected rule.
                var predecessors = this.lbRules.ItemsSource
                    .OfType<DetectorRuleEditorRuleViewModel>() // convert to DetectorRuleEditorRuleViewModel.
                    .Except(new[] { current }) // select all except the current
                    .Select(m => _metadata.Adapter.ReadBackRule(m.ToEditingRule(_observationType, _fields)))
                    // readback (note that the dynamic properties filled in by GetEditingRule() are irrelevant for any implementation of this method)
                        .ToArray(); // trigger immediate evaluation
                _ruleScopeEditing.UpdateUIForRule(_metadata.Adapter.ReadBackRule(_currentlyEditingRule), predecessors);
            }
            
            txtBoxRuleName.Text = current.Name;
            // Only days, hours and minutes are shown, so a lockout of 1.02:30:45 appears as 1, 2
            // and 30. Saving rebuilds the span with zero seconds.
            txtBoxLockoutDays.Text = current.LockoutTimeSpan.Days.ToString();
            txtBoxLockoutHours.Text = current.LockoutTimeSpan.Hours.ToString();
            txtBoxLockoutMins.Text = current.LockoutTimeSpan.Minutes.ToString();
            txtBoxTriggerCount.Text = current.TriggingCount.ToString();
            txtBoxTriggerDays.Text = current.TriggerTimeSpan.Days.ToString();
            txtBoxTriggerHours.Text = current.TriggerTimeSpan.Hours.ToString();
            txtBoxTriggerMins.Text = current.TriggerTimeSpan.Minutes.ToString();
            checkBoxEnabled.IsChecked = current.Enabled;
        }

        /// <summary>
        /// Save and Cancel work only outside Read mode and only while editing is enabled. Up and
        /// down need a selection and at least two rule rows; the placeholder is not counted. With 3
        /// rules and index 2 selected, down is disabled and up is enabled.
        /// </summary>
        private void EnableButtons()
        {
            var hasEditingMode = (InputMode != InputModes.Read) && EditingEnabled ;
            btnCancel.IsEnabled = hasEditingMode;
            btnSave.IsEnabled = hasEditingMode;

            DetectorRuleEditorRuleViewModel selected = this.lbRules.SelectedItem as DetectorRuleEditorRuleViewModel;
            bool hasSelection = selected != null;

            int idx = lbRules.SelectedIndex;

            var count = this.lbRules.Items.OfType<DetectorRuleEditorRuleViewModel>().Count();
            // Despite its name, this is true whenever a rule is selected and there are at least
            // two rules.
            var isLastSelected = count <= 1 ? false : hasSelection;

            btnDown.IsEnabled = isLastSelected && idx < count - 1 && this.EditingEnabled;
            btnUp.IsEnabled = isLastSelected && idx > 0 && this.EditingEnabled;

            btnDeleteRule.IsEnabled = hasSelection && this.EditingEnabled;
        }

        /// <summary>
        /// Resets the fields to blanks with the Enabled box checked. The scope editor gets a null
        /// rule and every listed rule as context.
        /// </summary>
        private void ClearDetails()
        {
            txtBoxRuleName.Text = string.Empty;
            txtBoxLockoutDays.Text = string.Empty;
            txtBoxLockoutHours.Text = string.Empty;
            txtBoxLockoutMins.Text = string.Empty;
            txtBoxTriggerCount.Text = string.Empty;
            txtBoxTriggerDays.Text = string.Empty;
            txtBoxTriggerHours.Text = string.Empty;
            txtBoxTriggerMins.Text = string.Empty;
            checkBoxEnabled.IsChecked = true;

            if (_ruleScopeEditing != null)
            {
                var predecessors = this.lbRules.ItemsSource
                    .OfType<DetectorRuleEditorRuleViewModel>() // convert to DetectorRuleEditorRuleViewModel.
                    .Select(m => _metadata.Adapter.ReadBackRule(m.ToEditingRule(_observationType, _fields)))
                    // readback (note that the dynamic properties filled in by GetEditingRule() are irrelevant for any implementation of this method)
                    .ToArray(); // trigger immediate evaluation
                _ruleScopeEditing.UpdateUIForRule(null, predecessors);
            }
        }
     
        #region Button Clicks

        /// <summary>
        /// Swaps priorities with the row above in the repository, then reloads with the same ID
        /// selected so the highlight follows the moved rule.
        /// </summary>
        private void btnUp_Click(object sender, RoutedEventArgs e)
        {
            DetectorRuleEditorRuleViewModel rule = this.lbRules.SelectedItem as DetectorRuleEditorRuleViewModel;
            var idx = lbRules.SelectedIndex;
            // With no selection the index is -1; the null check on rule below covers that case.
            if (idx == 0) return; // Items in the list are ordered 0 to n. First index cant move up.
            if (rule == null) return;

            var prevRule = this.lbRules.Items[idx - 1] as DetectorRuleEditorRuleViewModel;
            if (rule != null && prevRule != null)
                RuleRepository.OrderingSwapPlaces(rule.ID, prevRule.ID);

            OnChange();
            var giveFocus = false;
            LoadLoginRules(rule.ID, giveFocus: giveFocus);
        }

        /// <summary>
        /// Mirror of btnUp_Click using the row below. Items.Count includes the placeholder, so for
        /// the last real rule the next row is the placeholder; the cast gives null and no swap
        /// happens.
        /// </summary>
        private void btnDown_Click(object sender, RoutedEventArgs e)
        {
            DetectorRuleEditorRuleViewModel rule = this.lbRules.SelectedItem as DetectorRuleEditorRuleViewModel;
            var idx = lbRules.SelectedIndex;
            if (idx == lbRules.Items.Count - 1) return; // Items in the list are ordered 0 to n. Last index cant move down
            if (rule == null) return;

            var nextRule = this.lbRules.Items[idx + 1] as DetectorRuleEditorRuleViewModel;
            if (rule != null && nextRule != null)
                RuleRepository.OrderingSwapPlaces(rule.ID, nextRule.ID);

            OnChange();
            var giveFocus = false;
            LoadLoginRules(rule.ID, giveFocus: giveFocus);
        }

        /// <summary>
        /// Removes the selected rule only after the user answers Yes, then reloads with nothing
        /// selected and a focus request.
        /// </summary>
        private void btnDeleteRule_Click(object sender, RoutedEventArgs e)
        {
            DetectorRuleEditorRuleViewModel rule = this.lbRules.SelectedItem as DetectorRuleEditorRuleViewModel;
            var engine = RuleRepository;
            if (rule == null) return;
            
            var r = MessageBox.Show(this._uiStrings.LocalizedString("DetectorRuleEditor_ConfirmDeletion"),
                                    this._uiStrings.LocalizedString("DetectorRuleEditor_ConfirmDeletion_Caption"),
                                    MessageBoxButton.YesNo);
            if (r == MessageBoxResult.Yes)
            {
                engine.RemoveRule(rule.ID);

                OnChange();
                var giveFocus = true;
                LoadLoginRules(null, giveFocus: giveFocus);
            }
        }

        private void btnNewRule_Click(object sender, RoutedEventArgs e)
        {
            EnterCreateMode();
        }

        /// <summary>
        /// Switches to Create, clears the fields and fills default values. The lockout of 0 days 24
        /// hours 0 minutes becomes a one-day span once TimeSpan normalises it. The trigger is 100
        /// events within 1 hour.
        /// </summary>
        private void EnterCreateMode()
        {
            SetInputMode(InputModes.Create);
            EnableButtons();
            ClearDetails();
            
            txtBoxLockoutDays.Text = "0";
            txtBoxLockoutHours.Text = "24";
            txtBoxLockoutMins.Text = "0";
            txtBoxTriggerCount.Text = "100";
            txtBoxTriggerDays.Text = "0";
            txtBoxTriggerHours.Text = "1";
            txtBoxTriggerMins.Text = "0";
            checkBoxEnabled.IsEnabled = true; // if disabled earlier

            // SetInputMode reset this flag to false and the name box is empty now, so it is set
            // back to true to match.
            IsBeingCreatedEmpty = true;
            if (_ruleScopeEditing != null)
            {
                var predecessors = this.lbRules.ItemsSource
                    .OfType<DetectorRuleEditorRuleViewModel>() // convert to DetectorRuleEditorRuleViewModel.
                    .Select(m => _metadata.Adapter.ReadBackRule(m.ToEditingRule(_observationType, _fields)))
                    // readback (note that the dynamic properties filled in by GetEditingRule() are irrelevant for any implementation of this method)
                    .ToArray(); // trigger immediate evaluation
                _ruleScopeEditing.UpdateUIForRule(null, predecessors);
            }

            // focus
            this.txtBoxRuleName.Focus();
            this.txtBoxRuleName.SelectAll();
        }

        /// <summary>
        /// Also fires when LoadLoginRules changes the selection, so each reload refreshes the
        /// details panel.
        /// </summary>
        private void lbRules_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ShowDetails();
        }

        private void lbRules_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// Returns to Read mode and reloads from the repository with nothing selected, discarding
        /// unsaved field edits. The default giveFocus requests list focus.
        /// </summary>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Guid? newSelectedRuleID = null;
            SetInputMode(InputModes.Read);
            this.LoadLoginRules(newSelectedRuleID);
        }

        /// <summary>
        /// BeingCreatedName takes the name box text as it stands when the mode changes.
        /// IsBeingCreatedEmpty is reset here, and EnterCreateMode sets it afterwards as needed.
        /// </summary>
        private void SetInputMode(InputModes newMode)
        {
            InputMode = newMode;
            IsBeingCreated = (newMode == InputModes.Create);
            BeingCreatedName = txtBoxRuleName.Text;
            IsBeingCreatedEmpty = false;

            labelCreating.Visibility = (newMode == InputModes.Create) ? Visibility.Visible : Visibility.Collapsed;
            gridDetails.IsEnabled = (newMode != InputModes.Read);
        }

        /// <summary>
        /// Returns true with i = 0 for a blank box. For a non-negative integer it returns true with
        /// that value, so " 12 " gives 12. For "-3" or "abc" it shows a message and returns false.
        /// </summary>
        private bool ValidateNumberBox(System.Windows.Controls.TextBox tb, out int i)
        {
            var data = tb.Text.Trim();
            i = 0;
            if (string.IsNullOrEmpty(data)) return true; // we don't sweat empty, but it will count as zero anyway
            if (int.TryParse(data, out i) && i >= 0) // parses number and checks that there are no non-number chars. Int.TryParse ignores leading and trailing whitespace.
            {
                return true;
            }
            MessageBox.Show("Positive numbers only please.");
            return false;
        }

        /// <summary>
        /// Checks the name, name uniqueness (only in Create mode), the seven numeric boxes, span
        /// limits and the event count. On success it writes the values into the model, checks any
        /// stored scope errors and finally sets Enabled. Any failure shows a message and returns
        /// false.
        /// </summary>
        private bool ValidateModel(DetectorRuleEditorRuleViewModel model)
        {
            if (model == null) return false;

            // Stays 0 in Edit mode, where the existing priority is kept.
            int maxExistingPriority = 0;
            string newName = txtBoxRuleName.Text.Trim();
            if (string.IsNullOrEmpty(newName))
            {
                MessageBox.Show("You can not save an unnamed rule.", "Unnamed", MessageBoxButton.OK);
                return false;
            }
            if (InputMode == InputModes.Create) // create new rule
            {
                var engine = RuleRepository;
                

                // Validation 1: does the name of the new rule conflict an existing one
                bool anyWithSameName = engine.HasRuleWithName(newName);
                if (anyWithSameName)
                {
                    MessageBox.Show("A rule named " + newName + " already exist! Please enter another name and retry.", "Invalid name", MessageBoxButton.OK);
                    return false;
                }
                // A new rule gets the current maximum plus one, so with a maximum of 4 it becomes
                // 5 and is listed last.
                maxExistingPriority = engine.GetCurrentMaxPriority();
            }
            // Validation 2: we only accept valid daysets
            int trigDays;
            int trigHrs;
            int trigMins;
            if (!ValidateNumberBox(this.txtBoxTriggerDays, out trigDays))
            {
                return false;
            }
            if (!ValidateNumberBox(this.txtBoxTriggerHours, out trigHrs))
            {
                return false;
            }
            if (!ValidateNumberBox(this.txtBoxTriggerMins, out trigMins))
            {
                return false;
            }
            int blockedDays;
            int blockedHrs;
            int blockedMins;
            if (!ValidateNumberBox(this.txtBoxLockoutDays, out blockedDays))
            {
                return false;
            }
            if (!ValidateNumberBox(this.txtBoxLockoutHours, out blockedHrs))
            {
                return false;
            }
            if (!ValidateNumberBox(this.txtBoxLockoutMins, out blockedMins))
            {
                return false;
            }
            int newCount;
            if (!ValidateNumberBox(this.txtBoxTriggerCount, out newCount))
            {
                return false;
            }

            // Seconds are always zero. Out-of-range components are normalised, so 0 days, 0 hours
            // and 90 minutes give 1:30:00.
            var newTriggerSpan = new TimeSpan(trigDays, trigHrs, trigMins, 0);
            var newBlockingsSpan = new TimeSpan(blockedDays, blockedHrs, blockedMins, 0);
            // All components are non-negative and seconds are zero, so this is zero only when
            // days, hours and minutes are all zero.
            if ((int)newTriggerSpan.TotalMinutes == 0)
            {
                MessageBox.Show("Please specify a trigger time span");
                return false;
            }
            // Only spans above the limit are rejected; a span equal to _maxTriggerWindow passes
            // this check.
            if (newTriggerSpan > _maxTriggerWindow)
            {
                MessageBox.Show("Only trigger time span strictly less than "
                    + Math.Floor(_maxTriggerWindow.TotalDays) // in (potential) future, displays decimals
                    + " days are allowed.");
                return false;
            }
            if (newBlockingsSpan > _maxBlockDuration)
            {
                MessageBox.Show("Only lockout time span strictly less than "
                    + Math.Floor(_maxBlockDuration.TotalDays) // in (potential) future, displays decimals
                    + " days are allowed.");
                return false;
            }
            if ((int)newBlockingsSpan.TotalMinutes == 0)
            {
                MessageBox.Show("Please specify a lockout duration.");
                return false;
            }
            // A blank count box parses as 0 and also lands here.
            if (newCount == 0)
            {
                MessageBox.Show("Please specify the number of evens before trigging.");
                return false;
            }

            model.LockoutTimeSpan = newBlockingsSpan;
            model.TriggerTimeSpan = newTriggerSpan;
            model.Name = newName;
            model.Priority = (InputMode == InputModes.Edit) ? model.Priority : maxExistingPriority + 1; // set proper priority during creation
            model.TriggingCount = newCount;

            // Validation 5: validate failure window scope editing lines as per detector specific rules
            if (_previousScopeValidationErrors != null && _previousScopeValidationErrors.Any())
            {
                MessageBox.Show(string.Join(Environment.NewLine + Environment.NewLine, _previousScopeValidationErrors));
                return false;
            }

            // OK everything ok
            model.Enabled = checkBoxEnabled.IsChecked.GetValueOrDefault();
            return true;
        }

        /// <summary>
        /// Validates the current model and builds a DetectorRule from it. The rule passes through
        /// the scope editor if there is one, then the repository creates or edits it. Afterwards
        /// the control switches to Edit mode and reloads with the saved rule selected.
        /// </summary>
        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            var currentModel = GetCurrentModel(); if (currentModel == null) return;
            var newModelIsValid = ValidateModel(currentModel);
            if (!newModelIsValid) return;

            // Applied after validation, so the trigger boxes must still pass validation even
            // though their values are replaced by 1 hour and a count of 1 here.
            if (this._isCountryMetaRules)
            {
                // special case: country metas cannot meaningfully edit these
                currentModel.TriggerTimeSpan = TimeSpan.FromHours(1);
                currentModel.TriggingCount = 1;
            }

            var engine = RuleRepository;
            bool isCreateMode = (InputMode == InputModes.Create);
            // In create mode this fresh GUID is replaced by the ID that CreateRule returns.
            Guid newRuleID = isCreateMode ? Guid.NewGuid() : currentModel.ID;
            IDetectorRule newRule = new DetectorRule(currentModel.Name, 
                currentModel.Priority, 
                currentModel.Enabled, 
                currentModel.TriggerTimeSpan, 
                currentModel.TriggingCount, 
                currentModel.LockoutTimeSpan, 
                _observationType, 
            	_fields);

            if (_ruleScopeEditing != null)
            {
                // Round trip: the adapter converts the rule for the scope editor, the editor
                // writes its settings into it, and the adapter converts it back to IDetectorRule.
                var newRuleWithDynamicProperties = _metadata.Adapter.ReadBackRule(newRule);
                _ruleScopeEditing.SaveChangesToRule(newRuleWithDynamicProperties);
                newRule = _metadata.Adapter.ToIDetectorRule(newRuleWithDynamicProperties);
            }

            if (isCreateMode)
            {
                newRuleID = engine.CreateRule(newRule);
            }
            else if (InputMode == InputModes.Edit)
            {
                engine.EditRule(newRuleID, newRule);
            }

            OnChange();
            if (InputMode == InputModes.Create)
            {
                MessageBox.Show("New rule created succesfully!", "Create rule", MessageBoxButton.OK, MessageBoxImage.Information);        
            }
            else
            {
                MessageBox.Show("Rule edited succesfully!", "Edit rule", MessageBoxButton.OK, MessageBoxImage.Information);    
            }
            
            // Edit mode is set before the reload, so the reselected saved rule opens for further
            // editing.
            SetInputMode(InputModes.Edit);
            LoadLoginRules(newRuleID);
        }

        /// <summary>
        /// Create mode gets a fresh, unsaved view model. Otherwise the result is the selected
        /// rule's view model, or null when nothing or only the placeholder is selected.
        /// </summary>
        private DetectorRuleEditorRuleViewModel GetCurrentModel()
        {
            DetectorRuleEditorRuleViewModel currentModel;
            if (InputMode == InputModes.Create)
            {
                DetectorRuleEditorRuleViewModel tmp = new DetectorRuleEditorRuleViewModel();
                tmp.ID = Guid.Empty; // all-zero ID means create new rule.
                currentModel = tmp;
            }
            else
            {
                currentModel = this.lbRules.SelectedItem as DetectorRuleEditorRuleViewModel;
            }
            return currentModel;
        }
        #endregion

        private void MisconfiguredResolveButton_OnClick(object sender, RoutedEventArgs e)
        {
            var forceShow = false;
            // Checks the audit policy given whether any rule is active, using the host window as
            // owner. The rule list is not reloaded here, so the warning panel changes only on the
            // next LoadLoginRules.
            bool sliFixApplied = AuditEventVerifier.VerifyAuditPolicyIfAnyWinlogonDetectorRules(
                RuleRepository.HasAnyActiveRules, 
                _contract.SettingsControl.Window, 
                forceShow);
            
        }

        private void txtBoxRuleName_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Updates the creating flags as the user types; outside create mode the flags are left
            // alone.
            if (this.InputMode != InputModes.Create)
            {
                return; // only update textbox contents while in create-new-rule mode, for the "(new) x" header
            }
            var txt = this.txtBoxRuleName.Text;
            this.IsBeingCreatedEmpty = string.IsNullOrWhiteSpace(txt);
            this.BeingCreatedName = this.txtBoxRuleName.Text;
        }

        /// <summary>
        /// Runs when the scope editor calls the action registered in SetRuleScopeEditingControl. It
        /// collects every message, stores null when there are none so ValidateModel passes, and
        /// refreshes the buttons. _ruleScopeEditing must be set before this is called.
        /// </summary>
        public void TriggerValidation()
        {
            var errors = new List<string>();
            _ruleScopeEditing.ValidateRuleScope((string err) => errors.Add(err));
            this._previousScopeValidationErrors = errors.Any() ? errors.ToArray() : null;
            this.EnableButtons();
        }

        /// <summary>
        /// Metadata is stored even when no scope editor is given, because the usage warning and the
        /// adapter come from it. metadata is dereferenced unconditionally below, so it must not be
        /// null.
        /// </summary>
        public void SetRuleScopeEditingControl(IRuleScopeEditingUserControlNonSpecific ruleScopeEditing, DetectorMetadata metadata)
        {
            this._metadata = metadata;
            if (ruleScopeEditing != null)
            {
                _ruleScopeEditing = ruleScopeEditing;
                this.groupFailureWindow.Visibility = _ruleScopeEditing.HideFailureWindow ? Visibility.Collapsed : Visibility.Visible;
                // Syncs the editor's read-only state now, because the EditingEnabled setter only
                // informs an editor that is already attached.
                _ruleScopeEditing.ReadOnlyStateChanged(!EditingEnabled);

                // The editor calls this back whenever its content needs validating, which keeps
                // _previousScopeValidationErrors current.
                _ruleScopeEditing.RegisterTriggerValidationAction(() => TriggerValidation());

                var frameworkElement = _ruleScopeEditing.Control;
                this.contentScope.Content = frameworkElement;
                // An editor that does not stretch gets an auto-sized row, and the warning row
                // takes the remaining space.
                if (frameworkElement.VerticalAlignment != VerticalAlignment.Stretch)
                {
                    this.rowScope.Height = GridLength.Auto;
                    this.rowWarning.Height = new GridLength(1, GridUnitType.Star);
                }
            }
            else
            {
                // MinHeight is cleared because WPF lets MinHeight override Height, which would
                // keep the empty row visible.
                this.rowScope.MinHeight = 0;
                this.rowScope.Height = new GridLength(0);
            }

            var warning = metadata.UsageWarning;
            if (warning != null)
            {
                this.labelUsageWarning.Text = CommonStrings.DetectorRuleEditor_UsageWarning + warning;
            }
            else
            {
                this.labelUsageWarning.Visibility = Visibility.Collapsed;
            }
        }

        public UserControl Control
        {
            get { return null; }
        }

        /// <summary>
        /// Both limits come from the same ObservationDuration value; ValidateModel rejects any
        /// trigger or lockout span above it.
        /// </summary>
        static private readonly TimeSpan _maxBlockDuration = ObservationDuration.ObservationDurationForConsiderationCacheMatching;
        static private readonly TimeSpan _maxTriggerWindow = ObservationDuration.ObservationDurationForConsiderationCacheMatching;

    }
}
