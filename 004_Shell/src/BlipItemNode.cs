/// <summary>
/// An entry of a rule group in the rule editor's tree (FontTheme.GetEntries); FontTheme asks
/// nothing more of it.
/// </summary>
public sealed class BlipItemNode
{
}
