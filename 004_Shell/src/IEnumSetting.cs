using System;
using Obvilin.Service.Shared;

/// <summary>
/// A setting holding one value of an enum.
/// </summary>
public interface IEnumSetting<T> where T : Enum
{
    ICurrentValue<T> Value { get; }

    void SetValue(T value);
}
