/// <summary>
/// A setting holding a number.
/// </summary>
public interface ISettingMarker
{
    ObservableValue<long> Value { get; }

    void SetValue(long value);
}
