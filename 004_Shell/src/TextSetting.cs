/*
 * Holds a mutable text value for an owner key. SetText pushes a new string into the
 * MutableMetricValue, and Value exposes it as an ICurrentValue.
 */
using Obvilin.Service.Shared;
public sealed class TextSetting : CommandHostBase, IValueSource, IBindable
{
    private readonly IMetricKey owner;
    private readonly MutableMetricValue<string> text;

    public TextSetting(IMetricKey owner, string text)
    {
        this.owner = owner;
        this.text = new MutableMetricValue<string>(text, null);
    }

    public override IMetricKey Owner => owner;

    public void SetText(string newText)
    {
        text.Update(newText);
    }

    public ICurrentValue<string> Value => text;
}
