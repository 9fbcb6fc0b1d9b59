/// <summary>
/// A setting holding a bool.
/// </summary>
public interface IBoolSetting
{
    ObservableValue<bool> Value { get; }
}
