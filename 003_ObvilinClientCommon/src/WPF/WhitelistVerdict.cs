/*
 * Result of a whitelist check: the address is either whitelisted or may be banned.
 */
namespace Obvilin.ClientCommon.WPF
{
	public enum WhitelistVerdict
	{
		Whitelisted,
		CanBeBanned
	}
}
