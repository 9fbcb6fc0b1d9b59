/*
 * A WPF user control for editing the country scope of a CountryMetaDetectorRule: the picked
 * country codes, whether the pick is inverse, and whether the rule applies only to failed results.
 * A host calls UpdateUIForRule to load a rule together with the other rules, which decide whether
 * inverse mode is allowed, and later calls SaveChangesToRule to write the control state back.
 * Selection changes from the country selector arrive through an observable on the dispatcher; each
 * one runs the registered validation action and re-syncs the mode list box. The
 * _changingModeProgrammatically flag makes the list box selection handler ignore changes that the
 * code itself makes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Concurrency;
using System.Diagnostics;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Microsoft.Win32;

using Obvilin.ClientCommon.Core;
using Obvilin.ClientCommon.Resources;
using Obvilin.ProviderInterface;
using static Obvilin.ClientCommon.Core.CountryMetaDetectorBundle;
using Obvilin.ClientCommon.Common;
using ActiproSoftware.Properties.Shared;
using ActiproSoftware.Controls.Shared;

namespace Obvilin.ClientCommon.WPF
{
   public partial class CountryMetaRuleScopeEditor : UserControl, IRuleScopeEditingUserControlExtra<CountryMetaDetectorRule>
   {
      /// <summary>
      /// Backs EditingEnabled with a default of false; ReadOnlyStateChanged sets it to the negation
      /// of the read-only state.
      /// </summary>
      public static readonly DependencyProperty EditingEnabledProperty =
         DependencyProperty.Register("EditingEnabled", typeof(bool), typeof(CountryMetaRuleScopeEditor), new PropertyMetadata(false));

      public CountryMetaRuleScopeEditor()
      {
         _cantChangeModeTooltip = new ToolTip { Content = @"This rule doesn't support selecting countries in an inverse fashion. To enable it, this rule must be the first one with a domain that applies, and any existing rule that applies must have its domain disjoint from this one." };
         _cantChangeModeSpan = new Span { Inlines = { @"This rule doesn't support selecting countries in an inverse fashion. To enable it, this rule must be the first one with a domain that applies, and any existing rule that applies must have its domain disjoint from this one." } };
         _changeModeToInverseSpan = new Span { Inlines = { @"Click here to change mode to inverse-select (other rules will need to be changed accordingly)." } };
         _changeModeToNormalSpan = new Span { Inlines = { @"Click here to change mode to normal-select (other rules will need to be changed accordingly)." } };
         _modeIsInverseSpan = new Span { Inlines = { @"This rule is in ", new Bold { Inlines = { @"inverse-select mode" } }, @". You need to re-configure other rules to handle the rest, or change these settings." } };
         _modeIsNormalSpan = new Span { Inlines = { @"This rule is in normal-select mode. Click here to change this." } };

         // Any SelectionChanged raised on listBoxMode while the XAML loads returns early in
         // ListBoxMode_OnSelectionChanged, so loading cannot alter _isInverse.
         _changingModeProgrammatically = true;
         InitializeComponent();
         _changingModeProgrammatically = false;

         listBoxMode.SetConsistentTheme();

         _componentsInited = true;

         // Syncs the mode list box once at startup; _allowedToSetInverse is still false here, so
         // the regular item is selected and the list box is disabled until UpdateUIForRule runs.
         this.ReactToSelectedCountryCodesOrInverseChange(this.countryMultiSelector.SelectedCountryCodes);

         // ObserveOnDispatcher keeps the handler on the UI thread, where it touches controls; the
         // validation action stays null until RegisterTriggerValidationAction is called.
         this.countryMultiSelector.SelectedCountryCodesCurrentValue
            .Observable
            .ObserveOnDispatcher()
            .Subscribe(selectedCountryCodes =>
         {
            if (_useToTriggerValidation != null)
               _useToTriggerValidation();

            this.ReactToSelectedCountryCodesOrInverseChange(selectedCountryCodes);
         });
      }

      private const string _pickedNormalText = @"Picked countries: (will be blocked)";
      private const string _pickedInverseText = @"Picked countries: (inverse; all others will be blocked)";

      private bool _componentsInited;

      /// <summary>
      /// Sets the mode list box from _allowedToSetInverse and _isInverse only; it sets the guard
      /// flag first so that its own selection change is not handled as a user choice.
      /// </summary>
      private void ReactToSelectedCountryCodesOrInverseChange(ISet<string> selectedCountryCodes)
      {
         _changingModeProgrammatically = true;

         if (_allowedToSetInverse)
         {
            listBoxMode.IsEnabled = true;

            if (_isInverse)
               listBoxMode.SelectedItem = listBoxItemModeInverse;
            else
               listBoxMode.SelectedItem = listBoxItemModeRegular;
         }
         else
         {
            // When inverse is not allowed, the regular item is shown even if _isInverse is true;
            // _isInverse itself is not changed here.
            listBoxMode.SelectedItem = listBoxItemModeRegular;
            listBoxMode.IsEnabled = false;
         }

         _changingModeProgrammatically = false;
      }

      public bool EditingEnabled
      {
         get { return (bool)this.GetValue(EditingEnabledProperty); }
         set { this.SetValue(EditingEnabledProperty, value); }
      }

      #region IRuleScopeEditingUserControl implementation

      /// <summary>
      /// Reports a single message when the selection is empty, in either mode, so an inverse rule
      /// with no picked countries is rejected as well.
      /// </summary>
      public void ValidateRuleScope(RuleScopeEditingValidationErrorReporter reporter)
      {
         var atLeastOneSelected = this.countryMultiSelector.SelectedCountryCodes.Count > 0;

         if (!atLeastOneSelected)
            reporter("At least one country must be selected.");
      }

      private bool _changingModeProgrammatically;

      private ToolTip _cantChangeModeTooltip;
      private Span _cantChangeModeSpan;
      private Span _changeModeToInverseSpan;
      private Span _changeModeToNormalSpan;
      private Span _modeIsInverseSpan;
      private Span _modeIsNormalSpan;

      private bool _updatingUIProgrammatically;

      private bool _isInverse;

      private Action _useToTriggerValidation;

      private bool _allowedToSetInverse;

      /// <summary>
      /// Works out whether inverse is allowed and syncs the mode before it replaces the countries
      /// and radio buttons; a null rule resets the control to an empty pick covering both failed
      /// and successful results.
      /// </summary>
      public void UpdateUIForRule(CountryMetaDetectorRule rule,
         CountryMetaDetectorRule[] otherRules)
      {
         _updatingUIProgrammatically = true;

         // An InverseMatch of null counts as false; for example, if one other rule has
         // InverseMatch true, inverse is disallowed and _isInverse is forced to false, while an
         // empty otherRules allows it.
         _allowedToSetInverse =
            !otherRules.Any(r => r.InverseMatch == true);

         _isInverse = false;
         if (_allowedToSetInverse && rule != null)
            _isInverse = rule.InverseMatch == true;
         this.ReactToSelectedCountryCodesOrInverseChange(this.countryMultiSelector.SelectedCountryCodes);

         if (rule == null)
         {
            this.countryMultiSelector.SelectedCountryCodes = new HashSet<string>();
            this.radioOnlyFailed.IsChecked = false;
            this.radioFailedAndSuccessful.IsChecked = true;
         }
         else
         {
            // A null Countries array gives an empty selection, and duplicate codes collapse in the
            // set.
            var newSelectedCountryCodes = new HashSet<string>(rule.Countries ?? new string[0]);
            this.countryMultiSelector.SelectedCountryCodes = newSelectedCountryCodes;

            // A null OnlyFailure is treated as false, which checks "failed and successful".
            var onlyFailure = rule.OnlyFailure == true;
            this.radioOnlyFailed.IsChecked = onlyFailure;
            this.radioFailedAndSuccessful.IsChecked = !onlyFailure;
         }

         _updatingUIProgrammatically = false;
      }

      /// <summary>
      /// Copies the selection into a new array and stores the current _isInverse; an unchecked or
      /// indeterminate radioOnlyFailed saves OnlyFailure as false.
      /// </summary>
      public void SaveChangesToRule(CountryMetaDetectorRule rule)
      {
         var newSelectedCountryCodes = this.countryMultiSelector.SelectedCountryCodes;
         var onlyFailure = this.radioOnlyFailed.IsChecked == true;
         rule.OnlyFailure = onlyFailure;
         rule.InverseMatch = _isInverse;
         rule.Countries = newSelectedCountryCodes.ToArray();
      }

      public void ReadOnlyStateChanged(bool isReadOnly)
      {
         this.EditingEnabled = !isReadOnly;
      }

      #endregion
      #region IRuleScopeEditingUserControlExtra implementation

      /// <summary>
      /// Keeps only the most recently registered action, which the selector subscription then calls
      /// on each selection change.
      /// </summary>
      public void RegisterTriggerValidationAction(Action useToTriggerValidation)
      {
         _useToTriggerValidation = useToTriggerValidation;
      }

      #endregion

      public UserControl Control
      {
         get { return this; }
      }

      private void MenuItemChangeModeKeep_OnClick(object sender, RoutedEventArgs e)
      {
         // Flips the mode but keeps the same picked countries, so the set of blocked countries
         // becomes its complement; the list box is then re-synced.
         _isInverse = !_isInverse;
         this.ReactToSelectedCountryCodesOrInverseChange(this.countryMultiSelector.SelectedCountryCodes);
      }

      private void MenuItemChangeModeInvert_OnClick(object sender, RoutedEventArgs e)
      {
         // Flips the mode and complements the pick, so the countries that end up blocked stay the
         // same: with codes A, B and C, a normal pick of {A} becomes an inverse pick of {B, C},
         // and A is still the only country blocked.
         _isInverse = !_isInverse;

         // Also swap the countries.
         var countryInfosByCode = SharedCountryInfo.CountriesByCode;
         var oldSelectedCountryCodes = this.countryMultiSelector.SelectedCountryCodes;
         // This count check runs only in debug builds.
         Debug.Assert(oldSelectedCountryCodes.Count <= countryInfosByCode.Count);
         var newSelectedCountryCodes = new HashSet<string>(countryInfosByCode.Keys);
         foreach (var code in oldSelectedCountryCodes)
         {
            newSelectedCountryCodes.Remove(code);
         }
         this.countryMultiSelector.SelectedCountryCodes = newSelectedCountryCodes;
      }

      private void ListBoxMode_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
      {
         // Returns early for changes the code made itself, which were already applied to
         // _isInverse.
         if (_changingModeProgrammatically)
            return;

         // In case of a weird combination of cases, snap back to what we currently know to be true.
         if (this.listBoxMode.SelectedItem == null)
         {
            // A null selection is put back to the item that matches _isInverse, under the guard
            // flag so this handler does not run again.
            _changingModeProgrammatically = true;

            if (_isInverse)
               this.listBoxMode.SelectedItem = this.listBoxItemModeInverse;
            else
               this.listBoxMode.SelectedItem = this.listBoxItemModeRegular;

            _changingModeProgrammatically = false;
         }
         else if (this.listBoxMode.SelectedItem == this.listBoxItemModeInverse)
         {
            // No check on _allowedToSetInverse is needed here, because the list box is disabled
            // whenever inverse is not allowed.
            _isInverse = true;
            this.ReactToSelectedCountryCodesOrInverseChange(this.countryMultiSelector.SelectedCountryCodes);
         }
         else if (this.listBoxMode.SelectedItem == this.listBoxItemModeRegular)
         {
            _isInverse = false;
            this.ReactToSelectedCountryCodesOrInverseChange(this.countryMultiSelector.SelectedCountryCodes);
         }
      }

      /// <summary>
      /// Replaces the pick with every known code that is not picked while keeping the mode: 3
      /// picked out of 250 known codes become the other 247. Picked codes that are not in
      /// CountriesByCode are dropped.
      /// </summary>
      private void ButtonInvert_OnClick(object sender, RoutedEventArgs e)
      {
         var countryInfosByCode = SharedCountryInfo.CountriesByCode;
         var oldSelectedCountryCodes = this.countryMultiSelector.SelectedCountryCodes;
         Debug.Assert(oldSelectedCountryCodes.Count <= countryInfosByCode.Count);
         var newSelectedCountryCodes = new HashSet<string>(countryInfosByCode.Keys);
         newSelectedCountryCodes.ExceptWith(oldSelectedCountryCodes);

         this.countryMultiSelector.SelectedCountryCodes = newSelectedCountryCodes;
      }
   }
}
