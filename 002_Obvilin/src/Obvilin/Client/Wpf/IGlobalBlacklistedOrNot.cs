/*
 * Single-flag contract that tells whether an item is globally blacklisted.
 */
using Newtonsoft.Json;

namespace Obvilin.Client.Wpf
{
	public interface IGlobalBlacklistedOrNot
	{
		bool IsGlobalBlacklisted { get; }
	}
}
