using Obvilin.Service.Shared;
/// <summary>
/// A setting holding a number.
/// </summary>
public interface ISettingMarker
{
    ICurrentValue<long> Value { get; }

    void SetValue(long value);
}
