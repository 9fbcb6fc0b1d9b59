using System.Windows;
using Obvilin.BlipData.Common;
using Obvilin.Service.Shared;

public sealed partial class FontTheme
{
	/// <summary>
	/// A rule group as the rule editor's tree shows it: its rule count, the style and text of its
	/// name, and the service's group; its entries are set with SetEntries.
	/// </summary>
	public FontTheme(ICurrentValue<int> levels, FontStyle fontStyle, string label, RuleGroupInfo owner)
	{
		this.levels = levels;
		this.fontStyle = fontStyle;
		this.label = label;
		this.owner = owner;
	}
}
