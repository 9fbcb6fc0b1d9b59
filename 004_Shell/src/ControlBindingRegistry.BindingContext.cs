using System;
using System.Windows.Controls;

internal sealed partial class ControlBindingRegistry<TOwner, TKey, TNote>
{
    /// <summary>
    /// One CreateBinding call: the control, its key, its note formatter and the binding made for
    /// it. ApplyBinding hands the control to a validation binder, which then shows the formatted
    /// note of the key's error (or of none) through the binding.
    /// </summary>
    private sealed class BindingContext<TControl> where TControl : Control
    {
        internal TControl control;
        internal TKey key;
        internal Func<bool, TControl, TNote?, StyledText> formatter;
        internal ValidationBinding<TControl, TKey, TNote> binding;

        internal void ApplyBinding(ValidationExtensions.ValidationBinder<TOwner, TKey, TNote> binder)
        {
            binder.BindFieldControl(control, key, (normalizeDisplayPosition, target, error) => binding.Notify(formatter(normalizeDisplayPosition, target, error)));
        }
    }
}
