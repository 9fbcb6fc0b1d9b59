using Obvilin.Service.Shared;
/// <summary>
/// A setting holding a text.
/// </summary>
public interface IValueSource
{
    ICurrentValue<string> Value { get; }

    void SetText(string newText);
}
