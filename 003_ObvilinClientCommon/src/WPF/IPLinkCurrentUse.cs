namespace Obvilin.ClientCommon.WPF
{
	/// <summary>
	/// Which list or state currently applies to an IP link.
	/// </summary>
	public enum IPLinkCurrentUse
	{
		Neutral,
		Blocked,
		Blacklist,
		GlobalBlacklist,
		Whitelist
	}
}
