using System;

/// <summary>
/// A view whose controls show validation notes for the fields of TField, with errors of TError.
/// </summary>
public interface IControlBinding<TField, TError>
    where TField : struct, Enum
    where TError : struct, Enum
{
}
