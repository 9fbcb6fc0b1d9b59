/*
 * Binds validation errors published by a host control's property to per-control callbacks in a WPF
 * form. A BindValidation extension creates a ValidationBinder, which subscribes to that property
 * through ReactiveUI's WhenAnyValue, observes on the dispatcher and ties the subscription to the
 * supplied CompositeDisposable. Callers then chain BindField or BindFieldControl calls to register
 * one closure per control. Every emission runs all closures in registration order, and each
 * closure gets the error map and a normalizeDisplayPosition flag. The flag comes from each
 * control's place in the focus-ordered input list, worked out from an error dictionary in one
 * constructor and from a ValidationReport in the other.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows.Controls;
using ReactiveUI;
using Shell;

public static class ValidationExtensions
{
    /// <summary>
    /// Dictionary-based entry point: the host exposes a field-to-error map, and each later
    /// BindField call finds its note control in errorDisplayerDictionary.
    /// </summary>
    public static ValidationBinder<THostControl, TValidationField, TValidationError>
        BindValidation<THostControl, TValidationField, TValidationError>(
            this THostControl hostControl,
            Expression<Func<THostControl, IReadOnlyDictionary<TValidationField, TValidationError>>>
                errorDictionaryProperty,
            IReadOnlyDictionary<Control, ValidationNoteControl> errorDisplayerDictionary,
            IReadOnlyDictionary<Control, TValidationField> validationFieldIndexer,
            IReadOnlyList<Control> focusChangeOrderedInputControls,
            CompositeDisposable disposeWith)
        where TValidationField : struct, Enum
        where TValidationError : struct, Enum
    {
        return new ValidationBinder<THostControl, TValidationField, TValidationError>(hostControl,
            errorDictionaryProperty, errorDisplayerDictionary,
            validationFieldIndexer, focusChangeOrderedInputControls, disposeWith);
    }

    /// <summary>
    /// Report-based entry point. The displayer map is not forwarded, so the resulting binder has no
    /// note controls to look up; BindFieldControl works without them.
    /// </summary>
    public static ValidationBinder<THostControl, TValidationField, TValidationError>
        BindValidation<THostControl, TValidationField, TValidationError>(
            this THostControl hostControl,
            Expression<Func<THostControl, ValidationReport<TValidationField, TValidationError>>>
                errorCollectionProperty,
            IReadOnlyDictionary<Control, ValidationNoteControl> errorDisplayerDictionary,
            IReadOnlyDictionary<Control, TValidationField> validationFieldIndexer,
            IReadOnlyList<Control> focusChangeOrderedInputControls,
            CompositeDisposable disposeWith)
        where TValidationField : struct, Enum
        where TValidationError : struct, Enum
    {
        return new ValidationBinder<THostControl, TValidationField, TValidationError>(hostControl,
            errorCollectionProperty, focusChangeOrderedInputControls,
            validationFieldIndexer, disposeWith);
    }

    public sealed class
        ValidationBinder<THostControl, TValidationField, TValidationError>
    where TValidationField : struct, Enum
    where TValidationError : struct, Enum
    {
        private readonly THostControl _hostControl;
        private readonly
           Expression<Func<THostControl, IReadOnlyDictionary<TValidationField, TValidationError>>>
           _errorDictionaryProperty;
        private readonly Expression<Func<THostControl, ValidationReport<TValidationField, TValidationError>>>?
            _errorCollectionProperty;
        private readonly
            IReadOnlyDictionary<Control, ValidationNoteControl>
            _errorDisplayerDictionary;
        private readonly IReadOnlyDictionary<Control, TValidationField>
            _validationFieldIndexer;
        private readonly IReadOnlyList<Control> _focusChangeOrderedInputControls;
        private readonly CompositeDisposable _lifetimeTracker;
        /// <summary>
        /// One entry per registered control, run in the order added; the control is kept beside its
        /// closure so each update can find the control's position in the focus order.
        /// </summary>
        private readonly List<(Control control, Action<IReadOnlyDictionary<TValidationField, TValidationError>, bool> binder)> _binders = new();

        public ValidationBinder(
            THostControl hostControl,
            Expression<Func<THostControl, IReadOnlyDictionary<TValidationField, TValidationError>>>
                errorDictionaryProperty,
            IReadOnlyDictionary<Control, ValidationNoteControl> errorDisplayerDictionary,
            IReadOnlyDictionary<Control, TValidationField> validationFieldIndexer,
            IReadOnlyList<Control> focusChangeOrderedInputControls,
            CompositeDisposable disposeWith)
        {
            _hostControl = hostControl;
            _errorDictionaryProperty = errorDictionaryProperty;
            _errorDisplayerDictionary = errorDisplayerDictionary;
            _validationFieldIndexer = validationFieldIndexer;
            _focusChangeOrderedInputControls = focusChangeOrderedInputControls;
            _lifetimeTracker = disposeWith;

            // Maps each focus-list control to its index; ToDictionary throws if the same control
            // appears twice in the list.
            var inputControlsPriorityDictionary = _focusChangeOrderedInputControls
                .Select((control, index) => (control, index))
                .ToDictionary(tuple => tuple.control, tuple => tuple.index);

            _hostControl.WhenAnyValue(_errorDictionaryProperty)
                .ObserveOnDispatcher()
                .Subscribe(errorDictionary =>
                {
                    // A null value is skipped, so every control keeps what it last showed.
                    if (errorDictionary is null)
                        return;
                    // Index of the furthest control in focus order that is focused or holds text,
                    // or -1 when no control does.
                    var lastTouchedIndex = Array.LastIndexOf(
                        _focusChangeOrderedInputControls.Select(IsFieldFilled).ToArray(), true
                    );

                    foreach (var bind in _binders)
                    {
                        // True when the control sits at or before that index. Example with focus
                        // order A, B, C where only B holds text: lastTouchedIndex is 1, so A and B
                        // get true and C gets false. A control missing from the list defaults to
                        // Int32.MaxValue and so always gets false.
                        var normalizeDisplayPosition = lastTouchedIndex >=
                                                       inputControlsPriorityDictionary.GetValueOrDefault(bind.control,
                                                           Int32.MaxValue);
                        bind.binder(errorDictionary, normalizeDisplayPosition);
                    }
                })
                .DisposeWith(_lifetimeTracker);
        }

        public ValidationBinder(
            THostControl hostControl,
            Expression<Func<THostControl, ValidationReport<TValidationField, TValidationError>>>
                errorCollectionProperty,
            IReadOnlyList<Control> focusChangeOrderedInputControls,
            IReadOnlyDictionary<Control, TValidationField> validationFieldIndexer,
            CompositeDisposable disposeWith)
        {
            _hostControl = hostControl;
            _errorCollectionProperty = errorCollectionProperty;
            _focusChangeOrderedInputControls = focusChangeOrderedInputControls;
            _validationFieldIndexer = validationFieldIndexer;
            _lifetimeTracker = disposeWith;

            _hostControl.WhenAnyValue(errorCollectionProperty)
                .ObserveOnDispatcher()
                .Subscribe(errorCollection =>
                {
                    if (errorCollection is null)
                        return;
                    // There could be multiple errors. At this moment, it is unknown which error will be selected for display.
                    // Therefore, this variable suggests the error precedence being used depending on the input control's priority.

                    var errorControlPriorityMap = _focusChangeOrderedInputControls
                        .Select((control, index) => _validationFieldIndexer.TryGetValue(control, out var field)
                            ? (control, index, field, hasError: errorCollection.InvalidFields.Contains(field))
                            : ((Control control, int index, TValidationField field, bool hasError)?)null)
                        .Where(o => o.HasValue)
                        .Select(o => o!.Value)
                        .ToDictionary(o => o.control, o => o);

                    // Highest index among the controls with an error, or -1 when none has one. Max
                    // over an empty map throws InvalidOperationException, so at least one
                    // focus-list control must have a field in the indexer.
                    var lastPriority = errorControlPriorityMap.Max(o => o.Value.hasError ? o.Value.index : -1);

                    foreach (var (control, binder) in _binders)
                    {
                        // Controls outside the map keep true. A mapped control before lastPriority
                        // gets true, one after it gets false, and the one at it gets true only
                        // while unfocused. Example with focus order A, B, C and errors on A and B:
                        // lastPriority is 1, so A gets true, B gets true unless focused, and C
                        // gets false. With no errors, every mapped control gets false.
                        var normalizeDisplayPosition = true;
                        if (errorControlPriorityMap.TryGetValue(control, out var priorityMapEntry))
                        {
                            normalizeDisplayPosition = false;
                            if (priorityMapEntry.index < lastPriority)
                            {
                                normalizeDisplayPosition = true;
                            }
                            else if (priorityMapEntry.index == lastPriority)
                            {
                                normalizeDisplayPosition = !control.IsFocused;
                            }
                        }

                        // Every binder receives the report's whole error map and picks out its own
                        // field's entry.
                        binder(errorCollection.Errors, normalizeDisplayPosition);
                    }
                })
                .DisposeWith(_lifetimeTracker);
        }

        public
            ValidationBinder<THostControl, TValidationField, TValidationError> BindField<
                TControl>(TControl control,
                FieldUpdateCallback<TControl> onBind)
            where TControl : Control
        {
            // The field and note control are resolved once, at bind time, and captured by the
            // closure rather than looked up on each update.
            var field = _validationFieldIndexer[control];
            var errorDisplayer = _errorDisplayerDictionary[control];
            Action<IReadOnlyDictionary<TValidationField, TValidationError>, bool> binder = (errorDictionary, normalizeDisplayPosition) =>
            {
                // The note is made visible before onBind runs with the error, and collapsed before
                // onBind runs with null when the field has no entry, so the callback sees the
                // visibility already set.
                if (errorDictionary.TryGetValue(field, out var error))
                {
                    errorDisplayer.Visibility = System.Windows.Visibility.Visible;
                    onBind(normalizeDisplayPosition, control, error, errorDisplayer);
                }
                else
                {
                    errorDisplayer.Visibility = System.Windows.Visibility.Collapsed;
                    onBind(normalizeDisplayPosition, control, null, errorDisplayer);
                }
            };
            // Registration order here is the order in which binders run on each update; returning
            // this lets calls be chained.
            _binders.Add((control, binder));

            return this;
        }

        public
            ValidationBinder<THostControl, TValidationField, TValidationError> BindFieldControl<TControl>(TControl control, TValidationField field,
                ErrorUpdateCallback<TControl> onBind) where TControl : Control
        {
            // Same lookup as BindField, but the field is passed in and there is no note control:
            // onBind gets the error, or null when the map has no entry for that field.
            Action<IReadOnlyDictionary<TValidationField, TValidationError>, bool> binder = (errorDictionary, normalizeDisplayPosition) =>
            {
                if (errorDictionary.TryGetValue(field, out var error))
                {
                    onBind(normalizeDisplayPosition, control, error);
                }
                else onBind(normalizeDisplayPosition, control, null);
            };

            _binders.Add((control, binder));

            return this;
        }

        public
            ValidationBinder<THostControl, TValidationField, TValidationError> BindField<TControl>(TControl[] controls,
                FieldUpdateCallback<TControl> onBind) where TControl : Control
        {
            // Each control is bound on its own with the same callback, so each one needs entries
            // in both the field indexer and the displayer map.
            foreach (var control in controls) BindField(control, onBind);
            return this;
        }

        /// <summary>
        /// A focused control counts as filled. Otherwise only a TextBox or PasswordBox with
        /// non-empty content counts, and any other control type returns false.
        /// </summary>
        internal static bool IsFieldFilled(Control control)
        {
            if (control.IsFocused != false) return true;

            if (control is TextBox textBox)
                return textBox.Text.Length > 0;
            if (control is PasswordBox passwordBox) return passwordBox.Password.Length > 0;

            return false;
        }

        /// <summary>
        /// Applies the same checks as IsFieldFilled: focus first, then the content length of a
        /// TextBox or PasswordBox.
        /// </summary>
        internal static bool IsFieldFilledOrFocused(Control control)
        {
            if (control.IsFocused) return true;

            if (control is TextBox textBox)
                return textBox.Text.Length > 0;
            if (control is PasswordBox passwordBox) return passwordBox.Password.Length > 0;

            return false;
        }

        /// <summary>
        /// TValidationError? is a nullable enum here, so null means the control's field has no
        /// error in the current map.
        /// </summary>
        public delegate void FieldUpdateCallback<in TControl>(bool normalizeDisplayPosition, TControl control,
            TValidationError? error, ValidationNoteControl errorDisplayer)
            where TControl : Control;

        /// <summary>
        /// Variant without the note control, used by BindFieldControl.
        /// </summary>
        public delegate void ErrorUpdateCallback<in TControl>(bool normalizeDisplayPosition, TControl control,
            TValidationError? error)
            where TControl : Control;
    }
}
