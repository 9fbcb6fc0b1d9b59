namespace Obvilin.ClientCommon.WPF
{
	/// <summary>
	/// Category depth for multi-selectors, with the same three levels as CategoryDepth.
	/// </summary>
	public enum MultiSelectorCategoryDepth
	{
		Flat,
		OneLevel,
		TwoLevels
	}
}
