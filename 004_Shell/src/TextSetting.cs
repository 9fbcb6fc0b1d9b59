using Obvilin.Service.Shared;
/// <summary>
/// A text setting whose changes are published to observers of Value.
/// </summary>
public sealed class TextSetting : CommandHostBase, IValueSource, IBindable
{
    private readonly IMetricKey owner;
    private readonly ObservableValue2<string> text;

    public TextSetting(IMetricKey owner, string text)
    {
        this.owner = owner;
        this.text = new ObservableValue2<string>(text, null);
    }

    public override IMetricKey Owner => owner;

    public void SetText(string newText)
    {
        text.Publish(newText);
    }

    public ICurrentValue<string> Value => text;
}
