/*
 * Keeps a lock-guarded map from each IP address to the time it was blocked and the conditions
 * behind it, and turns that map into a cached array of ban instructions. Writers go through
 * BeginSession, whose scope takes the shared lock when created and holds it until Dispose, so
 * readers on other threads wait until then. Each change a scope makes clears the cache, and the
 * next GetBanInstructions call rebuilds it under the lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using Obvilin.Client;
using Obvilin.ClientCommon;
using Obvilin.ClientCommon.Core;
using Obvilin.ProviderInterface;

/// <summary>
/// Handles a timestamp per IP address + overall thread safety.
/// </summary>
public sealed class BlockRegistry
{
	public BlockRegistry(bool userbanhm)
	{
		_userBan = userbanhm;
	}

	private readonly bool _userBan;

	private readonly object _syncRoot = new object();

	private readonly Dictionary<IPAddress, Tuple<DateTime, BlockCondition[]>> _bans = new Dictionary<IPAddress, Tuple<DateTime, BlockCondition[]>>();

	private BanInstruction[] _cachedInstructions = null;

	internal IBlockChecker BeginSession()
	{
		return new BlockUpdateScope(_bans, _syncRoot, InvalidateCache);
	}

	/// <summary>
	/// returns the time when the IP address was banned.
	/// </summary>
	/// <param name="ip">the IP address to check</param>
	/// <returns>null if the IP address is not in the banlist.</returns>
	public DateTime? GetBlockedSince(IPAddress ip)
	{
		Tuple<DateTime, BlockCondition[]> blockReason; 
		lock (_syncRoot)
		{
			if (!_bans.TryGetValue(ip, out blockReason))
			{
				return null;
			}
		}
		// Item1 is read after the lock is released; this is fine because a Tuple is never changed
		// in place, only replaced in the map.
		return blockReason.Item1;
	}

	public BanInstruction[] GetBanInstructions()
	{
		// The cache is read without the lock; null means a scope cleared it or it was never built.
		var cached = _cachedInstructions;
		if (cached == null)
		{
			lock (_syncRoot)
			{
				// With _userBan true, the third argument is true only when some condition comes
				// from a non-meta detector, and the fourth is false; with _userBan false, the
				// third is false and the fourth is true.
				cached = _bans.Select(a => new BanInstruction(new IPSingle(a.Key), a.Value.Item1, _userBan && HasNonMetaCondition(a.Value.Item2), !_userBan, a.Value.Item2)).ToArray();
				_cachedInstructions = cached;
			}
		}
		return cached;
	}

	/// <summary>
	/// Returns true at the first condition whose provider is not a meta detector; an empty array
	/// returns false.
	/// </summary>
	private bool HasNonMetaCondition(BlockCondition[] a)
	{
		foreach (var b in a)
		{
			if (AllKnownDetectors.IsMetaDetector(b.ProviderName))
			{
				continue;
			}
			return true;
		}
		return false;
	}

	private void InvalidateCache()
	{
		_cachedInstructions = null;
	}

	private sealed class BlockUpdateScope : IBlockChecker, IDisposable
	{
		public BlockUpdateScope(Dictionary<IPAddress, Tuple<DateTime, BlockCondition[]>> dict, object lockObj, Action notify)
		{
			_bans = dict;
			_syncRoot = lockObj;
			_onChanged = notify;
			// The lock is taken here and held for the scope's whole life, so callers must dispose
			// the scope on the thread that created it; _lockTaken makes Dispose release the lock
			// only once.
			Monitor.Enter(_syncRoot, ref _lockTaken);
		}

		private readonly Dictionary<IPAddress, Tuple<DateTime, BlockCondition[]>> _bans;

		private readonly object _syncRoot;

		private readonly Action _onChanged;

		private bool _lockTaken;

		/// <returns>true when a node was changed (added or modified); otherwise false</returns>
		public bool IsBlocked(IPAddress ip, DateTime time, BlockCondition[] reasons)
		{
			bool changed = false;
			Tuple<DateTime, BlockCondition[]> existing;
			// Only a new address or a different timestamp counts as a change, and the stored
			// conditions are replaced either way.
			if (_bans.TryGetValue(ip, out existing))
			{
				if (existing.Item1 != time)
				{
					changed = true;
				}
			}
			else
			{
				// does not exist
				changed = true;
			}
			_bans[ip] = Tuple.Create(time, reasons);
			MarkChanged(changed);
			return changed;
		}

		/// <returns>true when a node was deleted; otherwise false</returns>
		public bool IsAddressBanned(IPAddress ip)
		{
			// A missing address is not counted as a change.
			bool deleted = _bans.Remove(ip);
			MarkChanged(deleted);
			return deleted;
		}

		private bool _changed = false;

		private void MarkChanged(bool changed)
		{
			if (changed)
			{
				_changed = true;
				_onChanged();
			}
		}

		/// <summary>
		/// True once any call in this scope has changed the map.
		/// </summary>
		public bool HasActiveBlocks()
		{
			return _changed;
		}

		public void Dispose()
		{
			if (_lockTaken)
			{
				_lockTaken = false;
				Monitor.Exit(_syncRoot);
			}
		}
	}
}
