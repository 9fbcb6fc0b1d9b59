using System;

/// <summary>
/// A setting holding one value of an enum.
/// </summary>
public interface IEnumSetting<T> where T : Enum
{
    ObservableValue<T> Value { get; }

    void SetValue(T value);
}
