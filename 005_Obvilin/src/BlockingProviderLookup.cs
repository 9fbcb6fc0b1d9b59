/*
 * Translates a setting key string into its BlockingSpecialMode, ignoring case, and returns null
 * when the string matches no known key.
 */
using Obvilin.Protocol;
using System;
using System.Collections.Generic;

internal static class BlockingProviderLookup
{
	/// <summary>
	/// The invariant-culture, case-insensitive comparer lets keys differing only in letter case
	/// resolve to the same mode.
	/// </summary>
	private static readonly IReadOnlyDictionary<string, BlockingSpecialMode> _commandFromStringDictionary = new Dictionary<string, BlockingSpecialMode>(StringComparer.InvariantCultureIgnoreCase)
	{
#pragma warning disable IDE0055 // Fix formatting
		{ SettingKeys.ClearBlockingProvider, BlockingSpecialMode.ClearBlockingProvider },
		{ SettingKeys.LogBlockingProviderBlocks, BlockingSpecialMode.LogBlockingProviderBlocks },
#pragma warning restore IDE0055 // Fix formatting
	};

	public static BlockingSpecialMode? FindBlockingProviderAction(string str)
	{
		// Null becomes an empty string because dictionary lookups throw on a null key.
		if (_commandFromStringDictionary.TryGetValue(str ?? string.Empty, out var command))
			return command;
		return null;
	}
}
