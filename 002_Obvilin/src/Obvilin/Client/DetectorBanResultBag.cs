/*
 * Keeps a ban end time and its conditions for each IP address under one lock, and serves them as a
 * cached BanInstruction array. Writers call Mutate, whose mutation object enters the monitor in
 * its constructor and holds it until Dispose, so every other mutation and read waits until it is
 * disposed. A set or remove that changes the data clears the cache through a callback.
 * GetDetectorBanResults rebuilds the array only when the cache is empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Obvilin.ClientCommon;
using Obvilin.ClientCommon.Core;
using Obvilin.ClientCommon.WPF.RadarModels;
using Obvilin.ProviderInterface;

namespace Obvilin.Client
{
	public class DetectorBanResultBag
	{
		/// <summary>
		/// A ban is reportable only when this is true and some condition comes from a non-meta
		/// detector; the fourth BanInstruction argument is always the negation of this.
		/// </summary>
		private readonly bool _reportableBans;

		private readonly object _lock = new object();
		private readonly Dictionary<IPAddress, Tuple<DateTime, BlockCondition[]>> _byIPAddress = new Dictionary<IPAddress, Tuple<DateTime, BlockCondition[]>>();

		/// <summary>
		/// Null means stale. It is read outside the lock, and the array is rebuilt on the next call
		/// to GetDetectorBanResults.
		/// </summary>
		private BanInstruction[] _cachedInstructions = null;
		public DetectorBanResultBag(bool reportableBans)
		{
			_reportableBans = reportableBans;
		}

		internal IDetectorBanResultBagMutation Mutate()
		{
			// The reset callback runs while the mutation holds _lock, so it cannot interleave with
			// a rebuild inside the lock.
			return new DetectorBanResultMutation(_byIPAddress, _lock, () => { _cachedInstructions = null; });
		}

		public DateTime? GetEndTimeForIPAddress(IPAddress ipAddress)
		{
			Tuple<DateTime, BlockCondition[]> storedEndDate;
			// This lookup takes the lock.
			lock (_lock)
			{
				return _byIPAddress.TryGetValue(ipAddress, out storedEndDate) ? (DateTime?) storedEndDate.Item1 : null;
			}
		}

		public BanInstruction[] GetDetectorBanResults()
		{
			// The field is read once into a local, so the null check and the return use the same
			// array even if a mutation clears the field in between.
			var cached = _cachedInstructions;
			if (cached == null)
			{
				lock (_lock)
				{
					cached = _byIPAddress.Select(kvp =>
							new BanInstruction(new IPSingle(kvp.Key),
								kvp.Value.Item1, _reportableBans && IsReportableBecauseNotJustMetaDetector(kvp.Value.Item2), !_reportableBans,
								kvp.Value.Item2)

						).ToArray();
					_cachedInstructions = cached;
				}
			}

			return cached;
        }

		/// <summary>
		/// Returns true at the first condition from a non-meta provider. For example, [meta, meta]
		/// gives false and [meta, other] gives true; an empty array gives false.
		/// </summary>
		private bool IsReportableBecauseNotJustMetaDetector(BlockCondition[] blockConditions)
		{
			foreach (var blockCondition in blockConditions)
			{
				bool isDetector = AllKnownDetectors.IsMetaDetector(blockCondition.ProviderName);
				if (isDetector) continue;
				return true;
			}

			return false;
		}

		private class DetectorBanResultMutation : IDetectorBanResultBagMutation
		{
			private bool _lockTaken;

			private readonly Dictionary<IPAddress, Tuple<DateTime, BlockCondition[]>> _byIPAddress;
			private readonly object _lockObject;
			private readonly Action _pokeCached;

			private bool _hasChanged = false;

			public DetectorBanResultMutation(Dictionary<IPAddress, Tuple<DateTime, BlockCondition[]>> byIPAddress, object lockObject, Action pokeCached)
			{
				_byIPAddress = byIPAddress;
				_lockObject = lockObject;
				_pokeCached = pokeCached;
				// The ref flag is set only if the monitor was actually entered, and Dispose
				// releases it only in that case.
				System.Threading.Monitor.Enter(_lockObject, ref _lockTaken);
			}

			public bool HasChanged { get { return _hasChanged; }}

			/// <summary>
			/// The conditions are stored in every case, but only a new address or a different end
			/// date counts as a change and resets the cache.
			/// </summary>
			public bool SetBan(IPAddress address, DateTime endDateUTC, BlockCondition[] conditions)
			{
				bool changed = false;
				Tuple<DateTime, BlockCondition[]> tuple;
                if (_byIPAddress.TryGetValue(address, out tuple))
                {
	                if (tuple.Item1 != endDateUTC)
	                {
		                changed = true;
	                }
                }
				else
				{
					changed = true;
				}

				_byIPAddress[address] = Tuple.Create(endDateUTC, conditions);

				PokeCachedResult(changed);
				return changed;
			}

			public bool SetNoBan(IPAddress address)
			{
				// Remove returns false for an address it does not hold, so clearing an unknown IP
				// reports no change.
				var known = _byIPAddress.Remove(address);

				PokeCachedResult(known);
				return known;
			}

			private void PokeCachedResult(bool changed)
			{
				if (changed)
				{
					_hasChanged = true;
					_pokeCached();
				}
			}

			public void Dispose()
			{
				if (_lockTaken)
				{
					// The flag is cleared before Exit, so a second Dispose does nothing.
					_lockTaken = false;
					System.Threading.Monitor.Exit(_lockObject);
				}
			}
		}
	}
}
