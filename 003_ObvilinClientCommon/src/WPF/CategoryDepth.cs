namespace Obvilin.ClientCommon.WPF
{
	/// <summary>
	/// How many category levels a list is grouped into: none, one or two.
	/// </summary>
	public enum CategoryDepth
	{
		Flat,
		OneLevel,
		TwoLevels
	}
}
