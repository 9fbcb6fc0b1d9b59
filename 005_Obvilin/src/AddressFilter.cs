/*
 * Gathers addresses into one set and hands them out in bounded batches: AddAddresses merges new
 * ones in, and TakeAddresses removes up to a limit and leaves the rest for later calls. Both
 * methods swap in a new immutable set under one lock. After Disable, adds are ignored and takes
 * return an empty set.
 */
using System.Collections.Immutable;
using System.Net;

#nullable enable

internal sealed class AddressFilter
{
	private readonly object _blacklistedIpAddressSync = new object();
	/// <summary>
	/// Empty set carrying AddressComparer; sets derived from it by Union or ToBuilder keep that
	/// comparer.
	/// </summary>
	private static readonly ImmutableHashSet<IPAddress> _empty = ImmutableHashSet<IPAddress>.Empty.WithComparer(AddressComparer.GetInstance());
	private bool _mitmAttackDetected;
	private ImmutableHashSet<IPAddress> _blacklistedIpAddresses = _empty;

	public void Disable()
	{
		_mitmAttackDetected = true;
	}

	public void AddAddresses(ImmutableHashSet<IPAddress> ipAddresses)
	{
		if (_mitmAttackDetected)
		{
			return;
		}

		lock (_blacklistedIpAddressSync)
		{
			_blacklistedIpAddresses = _blacklistedIpAddresses.Union(ipAddresses);
		}
	}

	public ImmutableHashSet<IPAddress> TakeAddresses(int maximumIpAddressCount)
	{
		if (_mitmAttackDetected)
		{
			return _empty;
		}

		lock (_blacklistedIpAddressSync)
		{
			var blacklistedIpAddresses = _blacklistedIpAddresses;

			// Example: with five stored and a limit of 2, the first two in enumeration order are
			// returned and three stay; with a limit of 5 or more, the whole set is returned and
			// storage resets.
			if (blacklistedIpAddresses.Count > maximumIpAddressCount)
			{
				var originalBlacklistedIpAddresses = blacklistedIpAddresses;
				var takenIpAddressBuilder = originalBlacklistedIpAddresses.ToBuilder();
				takenIpAddressBuilder.Clear();

				var ipAddressBuilder = originalBlacklistedIpAddresses.ToBuilder();

				foreach (var ipAddress in originalBlacklistedIpAddresses)
				{
					if (takenIpAddressBuilder.Count >= maximumIpAddressCount)
					{
						break;
					}

					ipAddressBuilder.Remove(ipAddress);
					takenIpAddressBuilder.Add(ipAddress);
				}

				_blacklistedIpAddresses = ipAddressBuilder.ToImmutable();
				return takenIpAddressBuilder.ToImmutable();
			}

			_blacklistedIpAddresses = _empty;
			return blacklistedIpAddresses;
		}
	}
}
