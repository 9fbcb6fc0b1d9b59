using System.Collections.ObjectModel;
using System.Windows;
using Obvilin.BlipData.Common;
using Obvilin.Service.Shared;

public sealed class FontTheme
{
	private readonly ICurrentValue<int> levels;
	private readonly FontStyle fontStyle;
	private readonly string label;
	private readonly RuleGroupInfo owner;
	private ReadOnlyObservableCollection<BlipItemNode> entries;

	public ICurrentValue<int> GetLevels()
	{
		return levels;
	}

	public FontStyle FontStyle
	{
		get => fontStyle;
	}

	public string Label
	{
		get => label;
	}

	/// <summary>
	/// GetEntries must already hold a collection; a null one throws here.
	/// </summary>
	public bool HasNoEntries()
	{
		return GetEntries().Count == 0;
	}

	public RuleGroupInfo Owner
	{
		get => owner;
	}

	public ReadOnlyObservableCollection<BlipItemNode> GetEntries()
	{
		return entries;
	}

	public void SetEntries(ReadOnlyObservableCollection<BlipItemNode> value)
	{
		entries = value;
	}

	public bool IsValid()
	{
		return true;
	}
}
