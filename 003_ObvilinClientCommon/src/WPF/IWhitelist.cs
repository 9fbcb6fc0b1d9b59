namespace Obvilin.ClientCommon.WPF
{
	using System;
	using System.Net;

	using Obvilin.ProviderInterface;
	using Obvilin.ClientCommon.Core;

	/// <summary>
	/// A "whitelist" providing methods to enforce whitelisted IPRanges.
	/// </summary>
    public interface IWhitelist
	{
		/// <summary>
		/// A current snapshot of the whitelist as a read-only bag.
		/// </summary>
		CurrentValue<IReadOnlyIPBag> WhitelistBag { get; }
		
		/// <summary>
		/// Returns a <see cref="WhitelistVerdict"/> indicating whether or not the provided address can be banned.
		/// </summary>
		/// <param name="address"></param>
		/// <returns></returns>
		WhitelistVerdict CheckIPAddress(IPAddress address);
		
		/// <summary>
		/// Applies the whitelist ruling to the <paramref name="bagToFilter"/>.
		/// </summary>
		/// <param name="bagToFilter">The input bag to filter.</param>
		void RemoveWhitelistFromIPBag(IPBag bagToFilter);

		/// <summary>
		/// Returns the parts of the range not covered by the whitelist, which may be none or
		/// several ranges.
		/// </summary>
		IPRange[] RangesRemovingWhitelistFromRange(IPRange range);

		/// <summary>
		/// Signals when the whitelist data has been updated.
		/// </summary>
		event EventHandler WhitelistChanged;
	}
}
