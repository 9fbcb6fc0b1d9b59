using System;
using System.Windows.Controls;

/// <summary>
/// Validation host helpers.
/// </summary>
public static class ValidationHostExtensions
{
    /// <summary>
    /// Creates a binding registry for a validating host control.
    /// </summary>
    /// <typeparam name="THostControl">The type of the host control.</typeparam>
    /// <typeparam name="TValidationField">The validate target field.</typeparam>
    /// <typeparam name="TValidationError">The validation error reason.</typeparam>
    /// <param name="hostControl">The host control.</param>
    /// <returns>A binding registry.</returns>
    internal static ControlBindingRegistry<THostControl, TValidationField, TValidationError> ToValidationHost<THostControl, TValidationField, TValidationError>(this THostControl hostControl)
        where THostControl : Control, IControlBinding<TValidationField, TValidationError>
        where TValidationField : struct, Enum
        where TValidationError : struct, Enum =>
            new(hostControl);
}
