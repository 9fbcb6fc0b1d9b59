using Obvilin.Service.Shared;
/// <summary>
/// A setting holding a bool.
/// </summary>
public interface IBoolSetting
{
    ICurrentValue<bool> Value { get; }
}
