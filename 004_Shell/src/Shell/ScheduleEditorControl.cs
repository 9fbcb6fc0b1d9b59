/*
 * Edits one schedule condition in WPF: a date-and-time, date-only or time-only comparison, or a
 * weekday or month membership test, plus an optional time zone id. LoadSetting has to run first;
 * it stores the context and notifier, applies read-only state, and turns a stored record's
 * operator, flags and payload back into combo selections and editor values. Switching the kind
 * combo calls ShowWeekdays, ShowMonths or ShowDateTime, which swap the visible editors and fill
 * default operator selections. GetSnapshot reads the controls back into a new record using the
 * same flag encoding that LoadSetting decodes. The time zone popup builds a sorted, filterable
 * NodaTime zone tree on each opening and stores the chosen id in selectedZoneId.
 */
#nullable enable
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using ActiproSoftware.Windows;
using ActiproSoftware.Windows.Controls.Editors.Primitives;
using ActiproSoftware.Windows.Controls.Grids;
using ActiproSoftware.Windows.Data.Filtering;
using ActiproSoftware.Windows.Media;
using NodaTime;
using Obvilin.Service.Shared;

namespace Shell
{
    public sealed partial class ScheduleEditorControl : UserControl, ICriteriaNode, EditorMetadata
    {
        /// <summary>
        /// Context passed to LoadSetting. GetSnapshot copies its DetectorInfoId and Identifier into
        /// every record it builds, and while it is null GetSnapshot returns only a validation
        /// message.
        /// </summary>
        private ConditionContext? attribute;
        /// <summary>
        /// Set by LoadSetting. It disables the four combos and makes the two lists and the two
        /// value boxes read-only.
        /// </summary>
        private bool readOnly;
        /// <summary>
        /// Becomes true after the weekday list is first filled. From then on, ShowWeekdays(null)
        /// reloads the list's current selection instead of clearing it, so switching kinds away and
        /// back keeps the ticked days.
        /// </summary>
        private bool weekdaysLoaded;
        /// <summary>
        /// Same role as weekdaysLoaded, but for the month list held in timesList.
        /// </summary>
        private bool monthsLoaded;
        /// <summary>
        /// Record given to LoadSetting. GetSnapshot only checks that it is non-null and builds a
        /// new record instead of changing this one.
        /// </summary>
        private ServiceConfigRecord? descriptor;
        /// <summary>
        /// Assigned only in LoadSetting. Every handler that reports an edit calls it, so
        /// LoadSetting has to run before any of those handlers fire.
        /// </summary>
        private IChangeNotifier changeNotifier = null!;
        /// <summary>
        /// Only its Label is read, in OnTimeZonePopupOpening, where it is looked up as a zone id to
        /// mark one zone in the list.
        /// </summary>
        private FilterMenuModel optionSource = null!;

        private bool contentLoaded;
        /// <summary>
        /// Latest validation result from GetSnapshot, exposed through GetMessages. Each GetSnapshot
        /// call replaces it with either one error message or an empty list.
        /// </summary>
        private readonly MutableCurrentValue<ImmutableList<ValidationMessage>> messages =
            new MutableCurrentValue<ImmutableList<ValidationMessage>>(ImmutableList<ValidationMessage>.Empty, null);

        /// <summary>
        /// Chosen time zone id. The empty string means the system default zone; UpdatePopupText,
        /// the popup's selection logic and GetSnapshot all treat it that way.
        /// </summary>
        private string selectedZoneId = string.Empty;
        /// <summary>
        /// A single filter instance. OnSearchTextChanged changes its Value and attaches it to the
        /// tree or detaches it, instead of creating a new filter each time.
        /// </summary>
        private TimeZoneNameFilter zoneFilter = new TimeZoneNameFilter();

        /// <summary>
        /// Fills each combo from the shared static ChoiceItem instances. The combos hold only these
        /// objects, so the reference comparisons with SelectedItem elsewhere and the lookups in
        /// comparisons depend on it.
        /// </summary>
        public ScheduleEditorControl()
            {
            InitializeComponent();

            // Kind choices. OnKindChanged, ShowDateTime and GetSnapshot tell them apart by
            // reference.
            kindCombo.Items.Add(dateTimeChoice);
            kindCombo.Items.Add(dateChoice);
            kindCombo.Items.Add(timeChoice);
            kindCombo.Items.Add(weekdayChoice);
            kindCombo.Items.Add(monthChoice);

            // Every operator added here has an entry in comparisons, so GetSnapshot's indexer
            // lookup cannot miss for a selection taken from this combo.
            offsetCombo.Items.Add(equalChoice);
            offsetCombo.Items.Add(notEqualChoice);
            offsetCombo.Items.Add(lessOrEqualChoice);
            offsetCombo.Items.Add(lessChoice);
            offsetCombo.Items.Add(greaterOrEqualChoice);
            offsetCombo.Items.Add(greaterChoice);

            // The weekday and month combos get their own "is"/"is not" objects. Their labels come
            // from the same lookups, but each object is a separate key in comparisons.
            weekdayCombo.Items.Add(weekdayIsChoice);
            weekdayCombo.Items.Add(weekdayIsNotChoice);

            monthCombo.Items.Add(monthIsChoice);
            monthCombo.Items.Add(monthIsNotChoice);

            // UpdatePopupText at the end shows the no-zone label, because selectedZoneId starts
            // empty.
            timeZoneTree.ItemAdapter = new TreeItemAdapter();
            UpdatePopupText();
            }

        /// <summary>
        /// One entry per weekday, in the order the days list shows them. The selected values are
        /// stored as longs in an LongListPayload that is tagged with TypeSpecific1.
        /// </summary>
        private static readonly EditorBinding weekdayBinding = new EditorBinding(new[]
            {
            new NamedValue(StringTable.Lookup(-274397958), StringTable.Lookup(-274391603)),
            new NamedValue(StringTable.Lookup(-274374582), StringTable.Lookup(-274391560)),
            new NamedValue(StringTable.Lookup(-274391573), StringTable.Lookup(-274392045)),
            new NamedValue(StringTable.Lookup(-274392035), StringTable.Lookup(-274392059)),
            new NamedValue(StringTable.Lookup(-274392011), StringTable.Lookup(-274392003)),
            new NamedValue(StringTable.Lookup(-274392018), StringTable.Lookup(-274391978)),
            new NamedValue(StringTable.Lookup(-274391999), StringTable.Lookup(-274391991))
            });

        /// <summary>
        /// One entry per month, in display order. The selected values are stored as longs in an
        /// LongListPayload that is tagged with TypeSpecific2.
        /// </summary>
        private static readonly EditorBinding monthBinding = new EditorBinding(new[]
            {
            new NamedValue(StringTable.Lookup(-274374582), StringTable.Lookup(-274391942)),
            new NamedValue(StringTable.Lookup(-274391573), StringTable.Lookup(-274391964)),
            new NamedValue(StringTable.Lookup(-274392035), StringTable.Lookup(-274391915)),
            new NamedValue(StringTable.Lookup(-274392011), StringTable.Lookup(-274391935)),
            new NamedValue(StringTable.Lookup(-274392018), StringTable.Lookup(-274391923)),
            new NamedValue(StringTable.Lookup(-274391999), StringTable.Lookup(-274391877)),
            new NamedValue(StringTable.Lookup(-274391904), StringTable.Lookup(-274391896)),
            new NamedValue(StringTable.Lookup(-274391851), StringTable.Lookup(-274391843)),
            new NamedValue(StringTable.Lookup(-274391864), StringTable.Lookup(-274391824)),
            new NamedValue(StringTable.Lookup(-274391840), StringTable.Lookup(-274391825)),
            new NamedValue(StringTable.Lookup(-274391271), StringTable.Lookup(-274391296)),
            new NamedValue(StringTable.Lookup(-274391247), StringTable.Lookup(-274391240))
            });

        /// <summary>
        /// Shared, immutable choice objects. ChoiceItem does not override Equals, so comparisons
        /// and the SelectedItem checks match on identity, not on label text.
        /// </summary>
        private static readonly ChoiceItem equalChoice = new(StringTable.Lookup(-274391255));
        private static readonly ChoiceItem notEqualChoice = new(StringTable.Lookup(-274391201));
        private static readonly ChoiceItem lessOrEqualChoice = new(StringTable.Lookup(-274391183));
        private static readonly ChoiceItem lessChoice = new(StringTable.Lookup(-274391195));
        private static readonly ChoiceItem greaterOrEqualChoice = new(StringTable.Lookup(-274391164));
        private static readonly ChoiceItem greaterChoice = new(StringTable.Lookup(-274391106));
        private static readonly ChoiceItem weekdayIsChoice = new(StringTable.Lookup(-274398498));
        private static readonly ChoiceItem weekdayIsNotChoice = new(StringTable.Lookup(-274398514));
        private static readonly ChoiceItem monthIsChoice = new(StringTable.Lookup(-274398498));
        private static readonly ChoiceItem monthIsNotChoice = new(StringTable.Lookup(-274398514));

        /// <summary>
        /// Kind choices. Each selects one editor layout in OnKindChanged and one flag encoding in
        /// GetSnapshot.
        /// </summary>
        private static readonly ChoiceItem dateTimeChoice = new(StringTable.Lookup(-274391101));
        private static readonly ChoiceItem dateChoice = new(StringTable.Lookup(-274391049));
        private static readonly ChoiceItem timeChoice = new(StringTable.Lookup(-274391065));
        private static readonly ChoiceItem weekdayChoice = new(StringTable.Lookup(-274391529));
        private static readonly ChoiceItem monthChoice = new(StringTable.Lookup(-274371739));

        /// <summary>
        /// Maps each operator choice to the stored kind and an invert flag. "Not equal" has no kind
        /// of its own; it is stored as Equal with the invert flag set, and LoadSetting reverses
        /// this through ConditionComponentFieldOperatorFlags.Invert. The weekday and month choices both map to AnyOf and
        /// differ only in the invert flag.
        /// </summary>
        private static readonly Dictionary<ChoiceItem, ValueTuple<CombineMode, bool>> comparisons = new()
            {
            { lessOrEqualChoice, (CombineMode.LessThanOrEqual, false) },
            { lessChoice, (CombineMode.LessThan, false) },
            { greaterOrEqualChoice, (CombineMode.GreaterThanOrEqual, false) },
            { greaterChoice, (CombineMode.GreaterThan, false) },

            { equalChoice, (CombineMode.Equal, false) },
            { notEqualChoice, (CombineMode.Equal, true) },

            { weekdayIsChoice, (CombineMode.AnyOf, false) },
            { weekdayIsNotChoice, (CombineMode.AnyOf, true) },

            { monthIsChoice, (CombineMode.AnyOf, false) },
            { monthIsNotChoice, (CombineMode.AnyOf, true) }
            };

        /// <summary>
        /// Builds the popup button text: a fixed label when no zone is chosen, otherwise a prefix
        /// followed by the zone id itself.
        /// </summary>
        private void UpdatePopupText()
            {
            if (selectedZoneId == string.Empty)
                timeZonePopup.Content = StringTable.Lookup(-274391551);
            else
                timeZonePopup.Content = StringTable.Lookup(-274391500) + selectedZoneId;
            }

        /// <summary>
        /// Decodes a stored record into the UI. The operator and Policy flags choose the combo
        /// items, and the Schedule payload type chooses the kind and editor values. An unknown
        /// Settings value throws only after the fields and enabled state are already assigned.
        /// </summary>
        public void LoadSetting(
                        ConditionContext attribute,
                        FilterMenuModel optionSource,
                        ServiceConfigRecord descriptor,
                        IChangeNotifier changeNotifier,
                        bool readOnly)
            {
            this.readOnly = readOnly;

            this.optionSource = optionSource;
            this.attribute = attribute;

            this.changeNotifier = changeNotifier;
            this.descriptor = descriptor;

            // Operator and kind combos are disabled, not just read-only, so no selection change,
            // and therefore no layout switch, can come from the user.
            kindCombo.IsEnabled = !this.readOnly;
            offsetCombo.IsEnabled = !this.readOnly;
            monthCombo.IsEnabled = !this.readOnly;
            weekdayCombo.IsEnabled = !this.readOnly;

            // The two type-specific flags mean different things depending on the kind of value.
            // With an LongListPayload, TypeSpecific1 marks weekdays and TypeSpecific2 marks months.
            // With a TimestampMessage, TypeSpecific1 marks time-only and TypeSpecific2 marks
            // date-only.
            bool invert = (descriptor.Policy & ConditionComponentFieldOperatorFlags.Invert) == ConditionComponentFieldOperatorFlags.Invert;
            bool weekdays = (descriptor.Policy & ConditionComponentFieldOperatorFlags.TypeSpecific1) == ConditionComponentFieldOperatorFlags.TypeSpecific1;
            bool months = (descriptor.Policy & ConditionComponentFieldOperatorFlags.TypeSpecific2) == ConditionComponentFieldOperatorFlags.TypeSpecific2;

            // Reverses the encoding in comparisons. Equal with Invert selects "not equal", and the
            // four ordering operators ignore Invert.
            switch (descriptor.Settings)
                {
                case CombineMode.Equal:
                    offsetCombo.SelectedItem = invert ? notEqualChoice : equalChoice;
                    break;

                case CombineMode.LessThanOrEqual:
                    offsetCombo.SelectedItem = lessOrEqualChoice;
                    break;

                case CombineMode.LessThan:
                    offsetCombo.SelectedItem = lessChoice;
                    break;

                case CombineMode.GreaterThanOrEqual:
                    offsetCombo.SelectedItem = greaterOrEqualChoice;
                    break;

                case CombineMode.GreaterThan:
                    offsetCombo.SelectedItem = greaterChoice;
                    break;

                // AnyOf picks the weekday or month operator from the type flags. Weekdays win when
                // both flags are set, and when neither is set no combo is changed here.
                case CombineMode.AnyOf:
                    if (weekdays)
                        {
                        weekdayCombo.SelectedItem = invert
                            ? weekdayIsNotChoice
                            : weekdayIsChoice;
                        }
                    else if (months)
                        {
                        monthCombo.SelectedItem = invert
                            ? monthIsNotChoice
                            : monthIsChoice;
                        }

                    break;

                // Any other stored operator throws here, so the payload below is never shown for
                // it.
                default:
                    throw new ArgumentOutOfRangeException();
                }

            // The value editors receive the same read-only state as the combos above.
            timesList.IsReadOnly = this.readOnly;
            daysList.IsReadOnly = this.readOnly;
            dateBox.IsReadOnly = this.readOnly;
            timeBox.IsReadOnly = this.readOnly;

            // Takes the local clock reading and re-tags it as Utc without converting it, dropping
            // milliseconds. For example, local 14:05:09.730 becomes 14:05:09 Utc. It is used only
            // when the payload is not a TimestampMessage.
            DateTime time = DateTime.Now;
            var now = new DateTime(time.Year, time.Month, time.Day, time.Hour,
                                   time.Minute, time.Second, DateTimeKind.Utc);

            // List payloads hold weekday or month values. Everything else goes to the date/time
            // branch.
            if (descriptor.Schedule is LongListPayload listValue)
                {
                // A blank or whitespace zone text is stored as empty, which means the system
                // default. A missing TextSetting2 means the same.
                if (descriptor.Metadata is TextSetting2 zoneText)
                    {
                    selectedZoneId = string.IsNullOrWhiteSpace(zoneText.Text)
                        ? string.Empty
                        : zoneText.Text;
                    }
                else
                    {
                    selectedZoneId = string.Empty;
                    }

                UpdatePopupText();

                // The stored long values are handed to the list loaders unchanged, to be matched
                // against the binding entries.
                var values = listValue.Values;

                // TypeSpecific1 is checked first, so a list flagged with both is shown as
                // weekdays. With neither flag, the method returns below without changing the kind
                // or the editors.
                if (weekdays)
                    {
                    kindCombo.SelectedItem = weekdayChoice;
                    ShowWeekdays(values);
                    return;
                    }

                // Months use timesList as their list control, as ShowMonths and GetSnapshot do
                // too.
                if (months)
                    {
                    kindCombo.SelectedItem = monthChoice;
                    ShowMonths(values);
                    return;
                    }
                }
            else
                {
                // Same zone-id handling as the list branch, so the popup text stays in step
                // whichever payload was stored.
                if (descriptor.Metadata is TextSetting2 zoneText)
                    {
                    selectedZoneId = string.IsNullOrWhiteSpace(zoneText.Text)
                        ? string.Empty
                        : zoneText.Text;
                    }
                else
                    {
                    selectedZoneId = string.Empty;
                    }

                UpdatePopupText();

                // Anything other than a TimestampMessage falls back to the date-and-time kind, with
                // the current time from above.
                if (descriptor.Schedule is TimestampMessage dateTimeValue)
                    {
                    // The stored timestamp replaces the clock fallback and is shown in whichever
                    // boxes the kind uses.
                    now = dateTimeValue.Value;

                    // Date-only is tested before time-only, so a timestamp flagged with both opens
                    // as date-only. GetSnapshot never writes both flags.
                    bool isDate = (descriptor.Policy & ConditionComponentFieldOperatorFlags.TypeSpecific2) == ConditionComponentFieldOperatorFlags.TypeSpecific2;

                    bool isTime = (descriptor.Policy & ConditionComponentFieldOperatorFlags.TypeSpecific1) == ConditionComponentFieldOperatorFlags.TypeSpecific1;

                    if (isDate)
                        {
                        kindCombo.SelectedItem = dateChoice;
                        }
                    else
                    if (isTime)
                        {
                        kindCombo.SelectedItem = timeChoice;
                        }
                    else
                        {
                        kindCombo.SelectedItem = dateTimeChoice;
                        }
                    }
                else
                    {
                    // Non-timestamp, non-list payloads open as date-and-time showing the current
                    // time.
                    kindCombo.SelectedItem = dateTimeChoice;
                    }

                // A non-null value makes ShowDateTime overwrite the boxes instead of only filling
                // empty ones.
                ShowDateTime(now);
                }
            }

        /// <summary>
        /// Shows the month list. With null chunks and a list already loaded, the current ticks are
        /// kept. With null chunks on first use, the list starts with nothing selected. Passing
        /// explicit chunks, as LoadSetting does, always replaces the selection.
        /// </summary>
        private void ShowMonths(IReadOnlyList<long>? chunks)
            {
            if (monthsLoaded && chunks is null)
                {
                chunks = timesList.GetSelectedLongs();
                }

            monthsLoaded = true;
            // Loads the month entries with the selected values and registers OnMonthsChanged, so
            // later ticks reach the change notifier.
            timesList.LoadLongSelection(monthBinding, chunks ?? Array.Empty<long>(), OnMonthsChanged);

            offsetCombo.Visibility = Visibility.Collapsed;
            timeBox.Visibility = Visibility.Collapsed;
            dateBox.Visibility = Visibility.Collapsed;
            weekdayCombo.Visibility = Visibility.Collapsed;
            daysList.Visibility = Visibility.Collapsed;

            monthCombo.Visibility = Visibility.Visible;
            timesList.Visibility = Visibility.Visible;
            // All three operator combos get a default even though only the month combo is visible.
            // GetSnapshot rejects a snapshot if any of them is null, whichever kind is active.
            if (offsetCombo.SelectedItem is null)
                {
                offsetCombo.SelectedItem = equalChoice;
                }

            if (weekdayCombo.SelectedItem is null)
                {
                weekdayCombo.SelectedItem = weekdayIsChoice;
                }

            if (monthCombo.SelectedItem is null)
                {
                monthCombo.SelectedItem = monthIsChoice;
                }

            // Reports the layout change, so listeners can take a new snapshot.
            changeNotifier.NotifyChanged();
            }

        /// <summary>
        /// Shows the editors for the current date/time kind. A non-null value is written into the
        /// visible boxes. A null value, which comes from a kind change, only fills boxes that are
        /// still empty, so values typed before a kind switch survive it.
        /// </summary>
        private void ShowDateTime(DateTime? dateTime)
            {
            // The kind is read from the combo, so LoadSetting sets kindCombo before calling this.
            bool isDateSelected = kindCombo.SelectedItem == dateChoice;
            bool isTimeSelected = kindCombo.SelectedItem == timeChoice;

            // Set whenever the date box receives a value. It queues the caret placement in the
            // date box below.
            bool customValueSet = false;

            if (isDateSelected)
                {
                timeBox.Visibility = Visibility.Collapsed;
                dateBox.Visibility = Visibility.Visible;

                if (dateTime is not null)
                    {
                    dateBox.Value = dateTime.Value.Date;
                    customValueSet = true;
                    }
                }
            else if (isTimeSelected)
                {
                dateBox.Visibility = Visibility.Collapsed;
                timeBox.Visibility = Visibility.Visible;

                // Time-only writes the full DateTime into timeBox, but customValueSet stays false
                // because the date box is hidden.
                if (dateTime is not null)
                    {
                    timeBox.Value = dateTime;
                    }
                }
            else
                {
                dateBox.Visibility = Visibility.Visible;
                timeBox.Visibility = Visibility.Visible;

                if (dateTime is not null)
                    {
                    dateBox.Value = dateTime.Value.Date;
                    customValueSet = true;
                    timeBox.Value = dateTime;
                    }
                }

            // Fallback for kind changes: the same local-time-as-Utc reading as in LoadSetting,
            // used only for empty boxes. The hidden box is filled too, so GetSnapshot's non-null
            // assumptions hold after any later switch.
            if (dateTime is null)
                {
                var dtNow = DateTime.Now;
                var now = new DateTime(dtNow.Year, dtNow.Month, dtNow.Day, dtNow.Hour,
                                       dtNow.Minute, dtNow.Second, DateTimeKind.Utc);

                if (dateBox.Value is null)
                    {
                    dateBox.Value = now.Date;
                    customValueSet = true;
                    }

                if (timeBox.Value is null)
                    {
                    timeBox.Value = now;
                    }
                }

            // Deferred to ApplicationIdle so the date box has built its parts and inner text box
            // before SelectFirstDatePart looks for them.
            if (customValueSet)
                {
                Dispatcher.BeginInvoke(new Action(SelectFirstDatePart),
                                       DispatcherPriority.ApplicationIdle);
                }

            // Same defaults as in ShowMonths, keeping GetSnapshot's null check satisfied.
            if (offsetCombo.SelectedItem is null)
                {
                offsetCombo.SelectedItem = equalChoice;
                }

            if (weekdayCombo.SelectedItem is null)
                {
                weekdayCombo.SelectedItem = weekdayIsChoice;
                }

            if (monthCombo.SelectedItem is null)
                {
                monthCombo.SelectedItem = monthIsChoice;
                }

            // Only the operator combo and the date/time boxes set above stay visible. The weekday
            // and month editors are hidden.
            offsetCombo.Visibility = Visibility.Visible;
            weekdayCombo.Visibility = Visibility.Collapsed;
            daysList.Visibility = Visibility.Collapsed;
            monthCombo.Visibility = Visibility.Collapsed;
            timesList.Visibility = Visibility.Collapsed;

            changeNotifier.NotifyChanged();
            }

        /// <summary>
        /// Counterpart of ShowMonths for daysList. Null chunks reuse the existing ticks once the
        /// list has been loaded, and otherwise start empty.
        /// </summary>
        private void ShowWeekdays(IReadOnlyList<long>? chunks)
            {
            if (weekdaysLoaded && chunks == null)
                {
                chunks = daysList.GetSelectedLongs();
                }

            weekdaysLoaded = true;
            // Registers OnWeekdaysChanged, so day ticks reach the change notifier.
            daysList.LoadLongSelection(weekdayBinding, chunks ?? Array.Empty<long>(), OnWeekdaysChanged);

            offsetCombo.Visibility = Visibility.Collapsed;
            timeBox.Visibility = Visibility.Collapsed;
            dateBox.Visibility = Visibility.Collapsed;
            weekdayCombo.Visibility = Visibility.Visible;
            daysList.Visibility = Visibility.Visible;

            monthCombo.Visibility = Visibility.Collapsed;
            timesList.Visibility = Visibility.Collapsed;

            // Fills the defaults for all three operator combos, as the other Show methods do.
            if (monthCombo.SelectedItem is null)
                {
                monthCombo.SelectedItem = monthIsChoice;
                }

            if (offsetCombo.SelectedItem is null)
                {
                offsetCombo.SelectedItem = equalChoice;
                }

            if (weekdayCombo.SelectedItem is null)
                {
                weekdayCombo.SelectedItem = weekdayIsChoice;
                }

            changeNotifier.NotifyChanged();
            }

        /// <summary>
        /// Passes null to the Show methods, so each keeps what the user already entered for that
        /// kind instead of reloading stored values.
        /// </summary>
        private void OnKindChanged(object sender,
                                   SelectionChangedEventArgs e)
            {
            if (kindCombo.SelectedItem == weekdayChoice)
                {
                ShowWeekdays(null);
                }
            else
            if (kindCombo.SelectedItem == monthChoice)
                {
                ShowMonths(null);
                }
            else
                {
                ShowDateTime(null);
                }
            }

        /// <summary>
        /// Returns the current value of the validation holder. It changes on each GetSnapshot call.
        /// </summary>
        public ICurrentValue<ImmutableList<ValidationMessage>> GetMessages()
            {
            return messages.CurrentValue;
            }

        /// <summary>
        /// The control acts as its own metadata provider.
        /// </summary>
        EditorMetadata ICriteriaNode.GetProvider()
            {
            return this;
            }

        /// <summary>
        /// Despite its name, this returns the same current value as GetMessages, without any
        /// asynchronous work.
        /// </summary>
        ICurrentValue<ImmutableList<ValidationMessage>> IListProvider.GetItemsAsync()
            {
            return GetMessages();
            }

        /// <summary>
        /// Builds a record from the controls. It returns the record with no messages, or null with
        /// a single error when any required selection or the LoadSetting inputs are missing.
        /// </summary>
        public (ConditionComponentMsgPack?, ImmutableList<ValidationMessage>) GetSnapshot()
            {
            // All three operator combos are required whatever the kind. The Show methods' defaults
            // exist so this check passes.
            if (descriptor is null ||
                kindCombo.SelectedItem is null ||
                offsetCombo.SelectedItem is null ||
                weekdayCombo.SelectedItem is null || monthCombo.SelectedItem is null ||
                attribute is null)
                {
                ImmutableList<ValidationMessage> errors =
                    ImmutableList<ValidationMessage>.Empty.Add(new ValidationMessage(StringTable.Lookup(-274398629)));
                messages.Update(errors);
                return (null, errors);
                }

            // Clears any earlier error before building the record.
            messages.Update(ImmutableList<ValidationMessage>.Empty);

            // Weekday records store the operator and invert flag from weekdayCombo, the longs
            // ticked in daysList, TypeSpecific1, and the zone id. This is the same shape that
            // LoadSetting's weekday branch reads back.
            if (kindCombo.SelectedItem == weekdayChoice)
                {
                (CombineMode comparison, bool invert) = comparisons[(ChoiceItem)weekdayCombo.SelectedItem];

                return (new ServiceConfigRecord(attribute.DetectorInfoId,
                    attribute.Identifier,
                    comparison,
                    new LongListPayload(daysList.GetSelectedLongs()), (invert ? ConditionComponentFieldOperatorFlags.Invert
                        : ConditionComponentFieldOperatorFlags.None) | ConditionComponentFieldOperatorFlags.TypeSpecific1,
                    new TextSetting2(selectedZoneId)), ImmutableList<ValidationMessage>.Empty);
                }

            // Month records mirror the weekday case, with monthCombo, timesList and TypeSpecific2.
            if (kindCombo.SelectedItem == monthChoice)
                {
                (CombineMode comparison,
                    bool invert) = comparisons[(ChoiceItem)monthCombo.SelectedItem];

                return (new ServiceConfigRecord(attribute.DetectorInfoId,
                    attribute.Identifier,
                    comparison,
                    new LongListPayload(timesList.GetSelectedLongs()), (invert ? ConditionComponentFieldOperatorFlags.Invert
                        : ConditionComponentFieldOperatorFlags.None) | ConditionComponentFieldOperatorFlags.TypeSpecific2,
                    new TextSetting2(selectedZoneId)), ImmutableList<ValidationMessage>.Empty);
                }

            (CombineMode Operator, bool invert2) = comparisons[(ChoiceItem)offsetCombo.SelectedItem];

            // Each flag is true unless the other single-part kind is chosen. Date-and-time gives
            // true and true, date gives date only, and time gives time only.
            bool dateChecked = kindCombo.SelectedItem != timeChoice,
                 timeChecked = kindCombo.SelectedItem != dateChoice;

            // Time-only stores TypeSpecific1, date-only stores TypeSpecific2, and date-and-time
            // stores neither. This matches the order LoadSetting tests the flags in.
            ConditionComponentFieldOperatorFlags type = timeChecked && !dateChecked
                ? ConditionComponentFieldOperatorFlags.TypeSpecific1
                : !timeChecked && dateChecked
                    ? ConditionComponentFieldOperatorFlags.TypeSpecific2
                    : ConditionComponentFieldOperatorFlags.None;

            // Combines the parts into one timestamp. A time-only value adds timeBox's time of day
            // to the fixed Utc base date, so 09:30 is stored on that base day. A date-only value
            // is the date box's date with zero time. The box used for each part is dereferenced
            // with !, relying on ShowDateTime having filled it.
            return (new ServiceConfigRecord(attribute.DetectorInfoId,
                attribute.Identifier,
                Operator,
                new TimestampMessage((dateChecked ? dateBox.Value!.Value : new DateTime(2000, 1, 1, 0, 0, 0, DateTimeKind.Utc)) +
                    (timeChecked ? timeBox.Value!.Value.TimeOfDay : TimeSpan.Zero)),
                (invert2 ? ConditionComponentFieldOperatorFlags.Invert : ConditionComponentFieldOperatorFlags.None) | type,
                new TextSetting2(selectedZoneId)), ImmutableList<ValidationMessage>.Empty);
            }

        /// <summary>
        /// This and the operator handlers below only report that the condition changed. They store
        /// nothing, because GetSnapshot reads the controls directly.
        /// </summary>
        private void OnDateValueChanged(object? sender, EventArgs e)
            {
            changeNotifier.NotifyChanged();
            }

        private void OnTimeValueChanged(object? sender, EventArgs e)
            {
            changeNotifier.NotifyChanged();
            }

        private void OnOperatorChanged(object sender, SelectionChangedEventArgs e)
            {
            changeNotifier.NotifyChanged();
            }

        private void OnWeekdayOperatorChanged(object sender, SelectionChangedEventArgs e)
            {
            changeNotifier.NotifyChanged();
            }

        private void OnMonthOperatorChanged(object sender, SelectionChangedEventArgs e)
            {
            changeNotifier.NotifyChanged();
            }

        /// <summary>
        /// Rebuilds the zone list each time the popup opens. It creates an item for every TZDB id
        /// that resolves to a zone, marks the one whose id matches optionSource.Label and the
        /// system default, sorts them by label, and selects the stored zone or else the default.
        /// </summary>
        private void OnTimeZonePopupOpening(object? sender,
                                            CancelRoutedEventArgs e)
            {
            IDateTimeZoneProvider
                zoneProvider = DateTimeZoneProviders.Tzdb;

            DateTimeZone
                systemZone = zoneProvider.GetSystemDefault();

            // A null Label, or one that is not a known TZDB id, leaves localZone null, so no zone
            // is marked from it.
            string? label = optionSource.Label;
            DateTimeZone? localZone = label != null
                ? zoneProvider.GetZoneOrNull(label)
                : null;

            ReadOnlyCollection<string> list = zoneProvider.Ids;

            TimeZoneItem? selectedItem = null;

            TimeZoneItem? defaultItem = null;

            // OrderBy reads the whole source before yielding anything, so TrackItem has run for
            // every zone, and set defaultItem and selectedItem, by the time ToList returns.
            List<TimeZoneItem> items = list
                .Select(id => zoneProvider.GetZoneOrNull(id))
                .Where(zone => zone != null)
                .Select(zone => TrackItem(new TimeZoneItem(zone, zone!.Id == localZone?.Id, zone.Id == systemZone.Id)))
                .OrderBy(GetLabel)
                .ToList();

            // When no listed zone reports itself as the system default, a zone-less placeholder is
            // inserted at the top and stands in for the default.
            if (defaultItem is null)
                {
                var systemItem = new TimeZoneItem(null, true, false);
                items.Insert(0, systemItem);
                defaultItem = systemItem;
                }

            // A stored id that matches no listed zone leaves selectedItem null, so the default
            // item is selected instead.
            selectedItem ??= defaultItem;

            var rootItem = new DetectorList(items);

            timeZoneTree.RootItem = rootItem;
            timeZoneTree.SelectedItem = selectedItem;

            return;

            // Side-effecting step of the query. It remembers the default item, selects it when no
            // zone is stored, and selects any item whose zone id equals selectedZoneId. That
            // exact-id match runs after the default check, so it takes priority.
            TimeZoneItem TrackItem(TimeZoneItem item)
                {
                if (item.IsSystemDefault())
                    {
                    defaultItem = item;
                    if (selectedZoneId == string.Empty)
                        {
                        selectedItem = item;
                        }
                    }

                if (item.Zone!.Id == selectedZoneId)
                    {
                    selectedItem = item;
                    }

                return item;
                }

            // Sort key. The default item and the current item get fixed labels, and every other
            // zone sorts by a shared prefix followed by its id.
            static string GetLabel(TimeZoneItem item)
                {
                if (!item.IsSystemDefault())
                    {
                    if (!item.IsCurrent())
                        {
                        return StringTable.Lookup(-274391586) + item.Zone!.Id;
                        }

                    return StringTable.Lookup(-274391611);
                    }

                return StringTable.Lookup(-274366546);
                }
            }

        private void OnTimeZonePopupClosed(object sender, RoutedEventArgs e)
            {
            }

        /// <summary>
        /// The Select button applies the tree's current selection.
        /// </summary>
        private void OnSelectClick(object sender, RoutedEventArgs e)
            {
            ApplySelectedZone();
            }

        /// <summary>
        /// Closing without Select leaves selectedZoneId and the popup text unchanged.
        /// </summary>
        private void OnCloseClick(object sender, RoutedEventArgs e)
            {
            timeZonePopup.IsPopupOpen = false;
            }

        /// <summary>
        /// Select is enabled only when the highlighted item's id differs from the stored one, so
        /// re-choosing the current zone is not offered.
        /// </summary>
        private void OnTimeZoneSelectionChanged(object? sender,
                                                SelectionChangedEventArgs e)
            {
            var selectEnabled = false;

            if (timeZoneTree.SelectedItem is TimeZoneItem z)
                {
                selectEnabled = z.GetZoneId() != selectedZoneId;
                }

            selectButton.IsEnabled = selectEnabled;
            }

        /// <summary>
        /// A double-click applies the highlighted zone, but only when it is a zone item.
        /// </summary>
        private void OnTimeZoneDoubleClick(object? sender,
                                           MouseButtonEventArgs e)
            {
            if (timeZoneTree.SelectedItem is TimeZoneItem)
                {
                ApplySelectedZone();
                }
            }

        /// <summary>
        /// Choosing the default item stores the empty string, and any other item stores its zone
        /// id. The popup closes and the change is reported even when nothing is highlighted.
        /// </summary>
        private void ApplySelectedZone()
            {
            if (timeZoneTree.SelectedItem is TimeZoneItem selectedZone)
                {
                if (selectedZone.IsSystemDefault())
                    {
                    selectedZoneId = string.Empty;
                    }
                else
                    {
                    selectedZoneId = selectedZone.GetZoneId();
                    }
                }

            timeZonePopup.IsPopupOpen = false;
            UpdatePopupText();
            changeNotifier.NotifyChanged();
            }

        /// <summary>
        /// Surrounding spaces are trimmed. Non-blank text enables the shared filter on the tree,
        /// and blank text detaches the filter so every zone shows again.
        /// </summary>
        private void OnSearchTextChanged(object? sender, TextChangedEventArgs e)
            {
            string filterString = searchBox.Text.Trim();
            if (!string.IsNullOrWhiteSpace(filterString))
                {
                zoneFilter.Value = filterString;
                zoneFilter.IsEnabled = true;
                timeZoneTree.DataFilter = zoneFilter;
                timeZoneTree.IsFilterActive = true;
                }
            else
                {
                zoneFilter.Value = null;
                zoneFilter.IsEnabled = false;
                timeZoneTree.DataFilter = null;
                timeZoneTree.IsFilterActive = false;
                }
            }

        /// <summary>
        /// Type-ahead from the tree. A letter key with no Ctrl or Alt is added to the search box,
        /// in lower case unless Shift is held, and the caret moves to the end. Key.A to Key.Z is a
        /// contiguous enum range, so the comparison covers exactly the letters. Plain Backspace
        /// removes the last character when there is one.
        /// </summary>
        private void OnTimeZoneTreePreviewKeyUp(object sender, KeyEventArgs e)
            {
            if (e.Key >= Key.A && e.Key <= Key.Z)
                {
                string input = e.Key.ToString();

                ModifierKeys modifiers = e.KeyboardDevice.Modifiers;
                bool shift = (modifiers & ModifierKeys.Shift) == ModifierKeys.Shift;
                bool control = (modifiers & ModifierKeys.Control) == ModifierKeys.Control;
                bool alt = (modifiers & ModifierKeys.Alt) == ModifierKeys.Alt;

                if (!control && !alt)
                    {
                    if (!shift)
                        {
                        input = input.ToLowerInvariant();
                        }

                    searchBox.Text += input;
                    searchBox.Focus();
                    searchBox.SelectionLength = 0;
                    searchBox.SelectionStart = searchBox.Text.Length;
                    e.Handled = true;
                    }
                }

            if (e.Key == Key.Back)
                {
                ModifierKeys modifiers = e.KeyboardDevice.Modifiers;
                bool shift = (modifiers & ModifierKeys.Shift) == ModifierKeys.Shift;
                bool control = (modifiers & ModifierKeys.Control) == ModifierKeys.Control;
                bool alt = (modifiers & ModifierKeys.Alt) == ModifierKeys.Alt;

                if (!shift && !control && !alt)
                    {
                    string text = searchBox.Text;

                    if (text.Length > 0)
                        {
                        text = text.Substring(0, text.Length - 1);
                        searchBox.Text = text;
                        searchBox.Focus();
                        searchBox.SelectionLength = 0;
                        searchBox.SelectionStart = searchBox.Text.Length;
                        e.Handled = true;
                        }
                    }
                }
            }

        /// <summary>
        /// With no modifiers, Up and Down typed in the search box move the tree selection to the
        /// previous or next sibling and give the tree focus. Nothing happens when no item is
        /// selected.
        /// </summary>
        private void OnSearchBoxPreviewKeyUp(object sender,
                                             KeyEventArgs e)
            {
            ModifierKeys modifiers = e.KeyboardDevice.Modifiers;
            bool shift = (modifiers & ModifierKeys.Shift) == ModifierKeys.Shift;
            bool control = (modifiers & ModifierKeys.Control) == ModifierKeys.Control;
            bool alt = (modifiers & ModifierKeys.Alt) == ModifierKeys.Alt;

            if (e.Key == Key.Up || e.Key == Key.Down)
                {
                if (!shift && !control && !alt && timeZoneTree.SelectedItem != null)
                    {
                    ITreeItemNavigator navigator = timeZoneTree.GetItemNavigator(timeZoneTree.SelectedItem);

                    if (e.Key == Key.Up)
                        {
                        navigator.GoToPreviousSibling();
                        }
                    else
                        {
                        navigator.GoToNextSibling();
                        }

                    timeZoneTree.SelectedItem = navigator.CurrentItem;

                    timeZoneTree.Focus();
                    e.Handled = true;
                    }
                }
            }

        /// <summary>
        /// Routes the tree's default action through the Select button, so it is ignored while that
        /// button is disabled.
        /// </summary>
        private void OnTimeZoneDefaultAction(object? sender, TreeListBoxItemEventArgs e)
            {
            if (e.Item is TimeZoneItem)
                {
                ButtonExtensions.InvokeIfEnabled(selectButton);
                }
            }

        private void OnMonthsChanged()
            {
            changeNotifier.NotifyChanged();
            }

        /// <summary>
        /// Places the caret at the start of the date box's first matching text part. It does
        /// nothing while the box is hidden, and any error from setting the position is ignored.
        /// </summary>
        private void SelectFirstDatePart()
            {
            if (dateBox.Visibility != Visibility.Visible)
                {
                return;
                }

            (IPart, int)? found = FindFirstTextPart(dateBox.Parts);
            if (found.HasValue)
                {
                // Takes the first TextBox descendant of the date box as the text editor whose
                // caret is moved.
                if (VisualTreeHelperExtended.GetDescendant(dateBox, typeof(TextBox), 0) is TextBox text)
                    {
                    try
                        {
                        text.SelectionStart = found.Value.Item2;
                        }
                    catch
                        {
                        }
                    }
                }
            }

        /// <summary>
        /// Reads a named property from each part by reflection, including non-public properties,
        /// and returns the first part whose value equals one of two names, together with its
        /// StartOffset. It returns null when no part matches or the property is missing.
        /// </summary>
        internal static (IPart, int)? FindFirstTextPart(IEnumerable<IPart> parts)
            {
            foreach (IPart part in parts)
                {
                string? kind = part.GetType()
                    .GetProperty(StringTable.Lookup(-274391403), BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                    ?.GetValue(part) as string;

                if (kind == StringTable.Lookup(-274391424) || kind == StringTable.Lookup(-274391409))
                    {
                    return (part, part.StartOffset);
                    }
                }

            return null;
            }

        private void OnWeekdaysChanged()
            {
            changeNotifier.NotifyChanged();
            }

        /// <summary>
        /// Tree filter: the root list always passes so its children can be tested. A zone passes
        /// when its display name, a separator and its description, joined, match the search text. A
        /// failing zone and any other item type are excluded along with their descendants.
        /// </summary>
        private sealed class TimeZoneNameFilter : StringFilterBase
            {
            public override DataFilterResult Filter(object item,
                                                    object context)
                {
                if (item is DetectorList)
                    {
                    return DataFilterResult.Included;
                    }

                if (item is TimeZoneItem zone)
                    {
                    if (!FilterByString(zone.DisplayName + StringTable.Lookup(-274345712) + zone.Description, Value))
                        {
                        return DataFilterResult.ExcludedWithDescendants;
                        }

                    return DataFilterResult.Included;
                    }

                return DataFilterResult.ExcludedWithDescendants;
                }
            }

        /// <summary>
        /// Combo entry that shows its label through ToString. Because Equals is not overridden, two
        /// choices with the same label are still different keys and different selections.
        /// </summary>
        private sealed class ChoiceItem
            {
            private readonly string displayName;

            public ChoiceItem(string displayName)
                {
                this.displayName = displayName;
                }

            public string DisplayName
                {
                get
                    {
                    return displayName;
                    }
                }

            public override string ToString()
                {
                return DisplayName;
                }
            }
        }
    }
