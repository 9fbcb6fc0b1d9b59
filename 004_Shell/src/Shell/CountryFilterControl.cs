using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ActiproSoftware.Windows;
using Obvilin.Service.Shared;

namespace Shell;

/// <summary>
/// Interaction logic for CountryFilterControl.xaml
/// </summary>
public sealed partial class CountryFilterControl : UserControl, ICriteriaNode, EditorMetadata
{
	// the subscriptions of this control
	private CompositeDisposable subscriptions;

	// the filter record the control is bound to
	private ServiceConfigRecord? filterRecord;

	// the context of the filter
	private ConditionContext? filterContext;

	// is the filter read-only?
	private bool isReadOnly;

	// is notified whenever the filter changes
	private IChangeNotifier? changeNotifier;

	// the applied country codes
	private ISet<string> appliedCountryCodes = ImmutableHashSet<string>.Empty;

	// the current validation errors
	private readonly MutableCurrentValue<ImmutableList<ValidationMessage>> validationErrors = new(ImmutableList<ValidationMessage>.Empty, null);


	/// <summary>
	/// the control constructor (called by XAML)
	/// </summary>
	public CountryFilterControl()
	{
		InitializeComponent();
		// Adding the shared option instances lets Bind and CreateFilter select and compare them by
		// reference.
		countryComboBox.Items.Add(includeOption);
		countryComboBox.Items.Add(excludeOption);
		// The collection must exist before the subscription below is added to it.
		subscriptions = new CompositeDisposable();
		((IObservable<ISet<string>>)countrySelector.SelectedCountryCodesCurrentValue)
			.Subscribe(OnSelectedCountryCodesChanged)
			.DisposeWith(subscriptions);
	}


	/// <summary>
	/// the include option
	/// </summary>
	private static readonly SelectionOption includeOption = new(StringTable.Lookup(-274398498));

	/// <summary>
	/// the exclude option
	/// </summary>
	private static readonly SelectionOption excludeOption = new(StringTable.Lookup(-274398514));


	/// <summary>
	/// only enable the apply and cancel buttons if the selection differs from the applied one
	/// </summary>
	/// <param name="selected"></param>
	private void UpdateButtonState(ISet<string> selected)
	{
		// Set equality ignores order, so reselecting the same countries in another order leaves
		// the buttons disabled.
		var enabled
			= !selected.SetEquals(appliedCountryCodes);
		applyButton.IsEnabled
		= cancelButton.IsEnabled
			= enabled;
	}


	/// <summary>
	/// handle click on the Apply-button
	/// </summary>
	private void OnApplyClick(object sender, RoutedEventArgs e)
	{
		// The selector's set becomes the applied set. The display update then writes it back to
		// the selector, which disables Apply and Cancel again.
		appliedCountryCodes = countrySelector.SelectedCountryCodes;
		popupButton.IsPopupOpen = false;
		UpdateSelectionDisplay();
	}


	/// <summary>
	/// handle click on the Cancel button
	/// </summary>
	private void OnCancelClick(object sender, RoutedEventArgs e)
	{
		// Closing is enough here, because the next opening restores the applied selection.
		popupButton.IsPopupOpen = false;
	}


	/// <summary>
	/// handle open event
	/// </summary>
	private void OnPopupOpening(object? sender, CancelRoutedEventArgs e)
	{
		// The selector is reset to the applied set each time the popup opens, so edits left by
		// Cancel or by closing the popup are discarded.
		countrySelector.SelectedCountryCodes = appliedCountryCodes;
	}


	/// <summary>
	/// handle close event
	/// </summary>
	private void OnPopupClosed(object sender, RoutedEventArgs e)
	{
	}


	/// <summary>
	/// inject the filter parameters and show the selection
	/// </summary>
	public void Bind(ConditionContext context, ServiceConfigRecord record, IChangeNotifier notifier, bool readOnly)
	{

		// This must be set before the display update below, which reads it to hide the buttons and
		// lock the selector.
		isReadOnly = readOnly;
		// store the context and the change notifier
		#region --- filter context ---

		filterContext = context;
		changeNotifier = notifier;

		#endregion
		// get the selected countries
		#region --- filter ---

		filterRecord = record;

		// determine the include/exclude mode
		var reopen
			= record.Policy.HasFlag(ConditionComponentFieldOperatorFlags.Invert);

		// select the include/exclude option
		if (record.Settings == CombineMode.Country)
		{
			// Exclude is chosen only when the record is a country filter with the Invert flag. Any
			// other record starts as include.
			countryComboBox.SelectedItem = reopen ? excludeOption : includeOption;
		}
		else
		{
			countryComboBox.SelectedItem = includeOption;
		}

		// load the country list
		switch (record.Schedule)
		{

			// handle country list
			case CountryCodeList list:
			{
				// get the list of country codes
				var countryCodes
					= list.Value;

				// create set of country codes
				var selectedCountryCodes
					= new HashSet<string>();

				// keep the known countries only
				foreach (var countryCode in countryCodes)
				{
					// Codes missing from the lookup are dropped, and the stored code is the one
					// from the lookup entry, so the applied set only holds codes the display and
					// the invert action know.
					if (CountryLookup.GetCountries().TryGetValue(countryCode, out var country))
					{
						selectedCountryCodes.Add(country.CountryCode);
					}
				}

				appliedCountryCodes = selectedCountryCodes;

				break;
			}

			// no country list
			default:
			{
				// A record without a country list starts with nothing applied. CreateFilter
				// rejects that until a country is applied.
				appliedCountryCodes = ImmutableHashSet<string>.Empty;

				break;
			}
		}

		UpdateSelectionDisplay();

		#endregion
	}


	/// <summary>
	/// update selection text, message text and label visibility
	/// </summary>
	private void UpdateSelectionDisplay()
	{

		// clear message
		selectedPanel.Children.Clear();

		switch (appliedCountryCodes.Count)
		{
			// no countries selected
			case 0:
			{
				// initialize label
				var message
					= new Label
					{
						Content = StringTable.Lookup(-274398494)
					,
						Opacity
							= 0.85
					,
						Padding
							= new Thickness(0.0D)
					};

				// show message
				selectedPanel.Children.Add(message);

				break;
			}

			// one country selected
			case 1:
			{
				// get country code
				var cc = appliedCountryCodes.First();

				// show proper element
				var message
					= new CountryFlagControl
					{
						CountryCode
							= cc
					};

				// show message
				selectedPanel.Children.Add(message);

				break;
			}

			// many countries selected - try to show maximum 10 countries
			default:
			{
				// calc number of all countries
				var allCountries = CountryLookup.GetCountries()
					.Count;

				// set defaults
				var showSelected = true;
				var countries = appliedCountryCodes;

				// check if to show the countries that are not selected instead
				if ((allCountries - appliedCountryCodes.Count) <= 10)
				{
					// invert countries selection
					showSelected = false;
					countries
						= CountryLookup.GetCountries().Keys.Except(appliedCountryCodes).ToHashSet();
				}

				// the country codes to show
				string[] messages;

				// check if all countries are selected
				if (!showSelected &&
				    countries.Count == 0)
				{
					// Reached only in inverted mode with nothing left out, so every known country
					// is applied. A count is shown instead of flags.
					var maximumReached = new Label
					{
						Content
							= StringTable.Lookup(-274391778)
						+ appliedCountryCodes.Count.ToString()
						+ StringTable.Lookup(-274391797)
					,
						Padding
							= new Thickness(0)
					};
					selectedPanel.Children.Add(maximumReached);
				}
				else
				{

					// fetch at most 10 countries
					messages = countries.Take(10)
						.ToArray();
					// The prefix and suffix labels frame the unselected countries, so a reader
					// doesn't take them for the selection.
					if (!showSelected)
					{
						var labelInverted = new Label
						{
							Content
								= StringTable.Lookup(-274391750)
						,
							Padding
								= new Thickness(0)
						};
						selectedPanel.Children.Add(labelInverted);
					}


					// remember flag
					var oneMessage = messages.Length == 1;

					// show countries
					foreach (var message in messages)
					{
						// initialize one message
						CountryFlagControl element = oneMessage switch
						{
							// single country => default display
							true => new()
							{
								CountryCode = message
							},

							// multiple countries => only show flag, not country name
							_ => new()
							{
								OnlyShowFlag = true,
								CountryCode = message
							}
						};

						// show message
						selectedPanel.Children.Add(element);
					}

					// indicate that there are more countries
					if (countries.Count > 10)
					{
						// initialize the more label
						var more = new Label
						{
							Content
								= StringTable.Lookup(-274391762)
						,
							FontFamily
								= Application.Current.TryFindResource(StringTable.Lookup(-274366680)) as FontFamily
						,
							FontSize
								= 14
						,
							Padding
								= new Thickness(0)
						};


						// show message
						selectedPanel.Children.Add(more);
					}

					// close the list of not selected countries
					if (!showSelected)
					{
						var suffixLabel = new Label
						{
							Content = StringTable.Lookup(-274344335)
						,
							Padding
								= new Thickness(0)
						};
						selectedPanel.Children.Add(suffixLabel);
					}

					// show the number of selected countries
					var selectedCountries
						= new Label
						{
							Content
								= StringTable.Lookup(-274371947)
						+ appliedCountryCodes.Count
						+ StringTable.Lookup(-274358461)
						,
							Padding
								= new Thickness(0)
					};

					// show message
					selectedPanel.Children.Add(selectedCountries);
				}

				break;
			}
		}

		// show the buttons if not readonly; otherwise hide them
		overlayGrid.Visibility
			= isReadOnly ? Visibility.Collapsed : Visibility.Visible;

		countrySelector.IsReadOnly = isReadOnly;
		// This assignment raises the selector's change stream, which refreshes the button state
		// against the new applied set.
		countrySelector.SelectedCountryCodes
			= appliedCountryCodes;

		// notify about the change
		changeNotifier.NotifyChanged();

		// update this option
		countryComboBox.IsEnabled
			= !isReadOnly;
	}


	/// <summary>
	/// invert the selection
	/// </summary>
	private void OnInvertClick(object sender, RoutedEventArgs e)
	{
		// determine the list of all selectable country codes that are not in the selection already
		var all
			= new HashSet<string>(CountryLookup.GetCountries().Keys);
		// The inversion is taken against the full lookup, so the result never holds codes outside
		// it.
		all.ExceptWith(countrySelector.SelectedCountryCodes);

		// replace the selection by the remaining countries
		countrySelector.SelectedCountryCodes = all;
	}


	/// <summary>
	/// notify about the changed include/exclude option
	/// </summary>
	private void OnComboBoxSelectionChanged(object sender, SelectionChangedEventArgs e)
	{
		changeNotifier.NotifyChanged();
	}


	/// <summary>
	/// compose the filter from the current selection
	/// </summary>
	public (ConditionComponentMsgPack?, ImmutableList<ValidationMessage>) CreateFilter()
	{

		#region --- exit if data is not initialized ---

		// An unbound control, or one with no include/exclude option, yields no filter and reports
		// it as incomplete.
		if (filterRecord == null || countryComboBox.SelectedItem == null ||
			filterContext == null)
		{
			var incompleteEvaluation = ImmutableList<ValidationMessage>.Empty
				.Add(value: new ValidationMessage(
					StringTable.Lookup(-274391723)
				));
			validationErrors.Update(incompleteEvaluation);
			return (
				null
				, incompleteEvaluation
			);
		}

		#endregion
		#region --- ensure at least one country is selected ---

		// An empty selection is rejected rather than composed into a filter that matches no
		// country.
		if (appliedCountryCodes.Count == 0)
		{
			var noSelection = ImmutableList<ValidationMessage>.Empty
				.Add(value: new ValidationMessage(
					StringTable.Lookup(-274391730)
				));
			validationErrors.Update(noSelection);
			return (
				null
				, noSelection
			);
		}
		// Earlier errors are cleared before a valid filter is returned, so subscribers see the
		// recovery.
		validationErrors.Update(ImmutableList<ValidationMessage>.Empty);
		#endregion

		#region --- compose the filter ---

		// get the invert setting
		var inversion
			= countryComboBox.SelectedItem == includeOption
				? ConditionComponentFieldOperatorFlags.None
					: ConditionComponentFieldOperatorFlags.Invert;

		// compose the filter update
		return (
			new ServiceConfigRecord(
				filterContext.DetectorInfoId
			, filterContext.Identifier
			, CombineMode.Country
			, new CountryCodeList(
					appliedCountryCodes.ToArray()
				)
			, inversion
			, null
			)
			, ImmutableList<ValidationMessage>.Empty
		);

		#endregion
	}


	public ICurrentValue<ImmutableList<ValidationMessage>> ValidationStream()
	{
		// Subscribers get every error list that CreateFilter publishes, including the empty list
		// after a valid composition.
		return validationErrors.CurrentValue;
	}

	ICurrentValue<ImmutableList<ValidationMessage>> IListProvider.GetItemsAsync() => ValidationStream();

	(ConditionComponentMsgPack?, ImmutableList<ValidationMessage>) ICriteriaNode.GetSnapshot() => CreateFilter();

	/// <summary>
	/// The control serves as its own list provider for its validation messages.
	/// </summary>
	EditorMetadata ICriteriaNode.GetProvider()
	{
		return this;
	}

	private void OnSelectedCountryCodesChanged(ISet<string> selected)
	{
		this.UpdateButtonState(selected);
	}

	private sealed class SelectionOption
	{
		private readonly string displayName;

		public SelectionOption(string displayName)
		{
			this.displayName = displayName;
		}

		public string DisplayName => displayName;

		/// <summary>
		/// The combo box shows the display name through this override.
		/// </summary>
		public override string ToString() => this.DisplayName;
	}
}
