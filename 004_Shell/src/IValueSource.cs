/// <summary>
/// A setting holding a text.
/// </summary>
public interface IValueSource
{
    ObservableValue<string> Value { get; }

    void SetText(string newText);
}
