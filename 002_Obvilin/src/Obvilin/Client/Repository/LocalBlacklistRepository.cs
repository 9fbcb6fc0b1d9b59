/*
 * Keeps a local IP blacklist in two tables: one for single addresses and one for start–end ranges.
 * Each public method gets a fresh context from the factory delegate inside a using block, so no
 * context or cached data is shared between calls. A range that covers one address is stored under
 * its first address's string form, and any other range under its first and last address strings.
 * Lookups by range compare those strings exactly, lookups by id need the caller to name the right
 * table, and reads parse the stored strings back into IPRange values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

using Obvilin.Client.LocalDatabase;
using Obvilin.ProviderInterface;

namespace Obvilin.Client.Repository
{
	public class LocalBlacklistRepository
		: IInternalBlacklistRepository
	{
		/// <summary>
		/// Invoked like a method, and each call yields a context that the calling method disposes.
		/// </summary>
		private readonly RepositoryFactory _repositoryFactory;

		public LocalBlacklistRepository(RepositoryFactory repositoryFactory)
		{
			if (repositoryFactory == null) throw new ArgumentNullException(nameof(repositoryFactory));
			_repositoryFactory = repositoryFactory;
		}

		public ListEntryInfo AddBlacklistEntry(IPRange range, string description)
		{
			using (var ctx = _repositoryFactory())
			{
				// The same CoversSingleAddress split picks the table in the removal, rename and
				// lookup methods. An entry is therefore found only through the same branch that
				// added it.
				if (range.CoversSingleAddress)
				{
					var ipEntry = new LocalBlacklistIPAddress()
					{
						LocalBlacklistIPAddressID = Guid.NewGuid(),
						IPAddress = range.FirstAddress.ToString(),
						Description = description,
					};
					ctx.LocalBlacklistIPAddresses.Add(ipEntry);
					ctx.SaveChanges();

					// The row is reloaded after saving, but the returned info is built from the
					// Guid generated here and the caller's range and description, not from
					// reloaded values.
					ctx.Entry(ipEntry).Reload();

					return new ListEntryInfo(ipEntry.LocalBlacklistIPAddressID, range, description);
				}
				else
				{
					var rangeEntry = new LocalBlacklistIPAddressRange()
					{
						LocalBlacklistIPAddressRangeID = Guid.NewGuid(),
						StartIPAddress = range.FirstAddress.ToString(),
						EndIPAddress = range.LastAddress.ToString(),
						Description = description,
					};
					ctx.LocalBlacklistIPAddressRanges.Add(rangeEntry);
					ctx.SaveChanges();

					ctx.Entry(rangeEntry).Reload();

					return new ListEntryInfo(rangeEntry.LocalBlacklistIPAddressRangeID, range, description);
				}
			}
		}

		/// <summary>
		/// Rows are only staged inside the loop and written by one SaveChanges at the end. Nothing
		/// checks for existing rows, so adding a range twice creates two rows with different ids.
		/// </summary>
		public void AddBlacklistEntries(Tuple<IPRange, string>[] entries)
		{
			using (var ctx = _repositoryFactory())
			{
				foreach (var t in entries)
				{
					var range = t.Item1;
					var description = t.Item2;

					if (range.CoversSingleAddress)
					{
						var ipEntry = new LocalBlacklistIPAddress()
						{
							LocalBlacklistIPAddressID = Guid.NewGuid(),
							IPAddress = range.FirstAddress.ToString(),
							Description = description,
						};
						ctx.LocalBlacklistIPAddresses.Add(ipEntry);
					}
					else
					{
						var rangeEntry = new LocalBlacklistIPAddressRange()
						{
							LocalBlacklistIPAddressRangeID = Guid.NewGuid(),
							StartIPAddress = range.FirstAddress.ToString(),
							EndIPAddress = range.LastAddress.ToString(),
							Description = description,
						};
						ctx.LocalBlacklistIPAddressRanges.Add(rangeEntry);
					}
				}
				ctx.SaveChanges();
			}
		}

		/// <summary>
		/// Gets the blacklist entries, ranges first, then single addresses.
		/// </summary>
		public ListEntryInfo[] GetBlacklistRangesAndAddresses()
		{
			LocalBlacklistIPAddress[] addresses;
			LocalBlacklistIPAddressRange[] addressRanges;

			// Both tables are read fully into arrays before the context is disposed, and parsing
			// then runs on those in-memory rows.
			using (var ctx = _repositoryFactory())
			{
				addressRanges = ctx.LocalBlacklistIPAddressRanges.ToArray();
				addresses = ctx.LocalBlacklistIPAddresses.ToArray();
			}

			var retval = new List<ListEntryInfo>();

			foreach (var entry in addressRanges)
			{
				IPRange range;
				var attempt = IPRange.TryParse((string)entry.StartIPAddress + "-" + entry.EndIPAddress, out range);

				if (attempt == IPRangeParseAttempt.Failed)
					continue;

				retval.Add(new ListEntryInfo(entry.LocalBlacklistIPAddressRangeID, range, entry.Description));
			}

			foreach (var entry in addresses)
			{
				IPRange range;
				var attempt = IPRange.TryParse((string)entry.IPAddress, out range);

				if (attempt == IPRangeParseAttempt.Failed)
					continue;

				retval.Add(new ListEntryInfo(entry.LocalBlacklistIPAddressID, range, entry.Description));
			}

			return retval.ToArray();
		}

		/// <summary>
		/// Quietly exits if the entry doesn't exist.
		/// </summary>
		public void RemoveBlacklistEntryRange(IPRange range)
		{
			using (var ctx = _repositoryFactory())
			{
				if (range.CoversSingleAddress)
				{
					var address = range.FirstAddress.ToString();
					// The match is on the exact stored string, so the address must have been
					// stored in the same textual form that ToString produces here.
					var entry = ctx.LocalBlacklistIPAddresses.FirstOrDefault(x => x.IPAddress == address);

					if (entry == null)
						return;

					ctx.LocalBlacklistIPAddresses.Remove(entry);
				}
				else
				{
					var startAddress = range.FirstAddress.ToString();
					var endAddress = range.LastAddress.ToString();
					var entry = ctx.LocalBlacklistIPAddressRanges
						.FirstOrDefault(x => x.StartIPAddress == startAddress && x.EndIPAddress == endAddress);

					if (entry == null)
						return;

					ctx.LocalBlacklistIPAddressRanges.Remove(entry);
				}

				// This is reached only when a row was found, because both branches return early
				// otherwise without saving.
				ctx.SaveChanges();
			}
		}

		/// <summary>
		/// Quietly exits if the entry doesn't exist.
		/// </summary>
		public void RemoveBlacklistAddressRange(Guid id)
		{
			using (var ctx = _repositoryFactory())
			{
				var entry = ctx.LocalBlacklistIPAddressRanges.FirstOrDefault(x => x.LocalBlacklistIPAddressRangeID == id);

				if (entry != null)
				{
					ctx.LocalBlacklistIPAddressRanges.Remove(entry);
					ctx.SaveChanges();
				}
			}
		}

		/// <summary>
		/// Quietly exits if the entry doesn't exist.
		/// </summary>
		public void RemoveBlacklistAddress(Guid id)
		{
			using (var ctx = _repositoryFactory())
			{
				var entry = ctx.LocalBlacklistIPAddresses.FirstOrDefault(x => x.LocalBlacklistIPAddressID == id);

				if (entry != null)
				{
					ctx.LocalBlacklistIPAddresses.Remove(entry);
					ctx.SaveChanges();
				}
			}
		}

		/// <returns>Null if id doesn't exist, otherwise the updated entry.</returns>
		public ListEntryInfo RenameBlacklistEntry(Guid id, IPRange range, string newDescription)
		{
			using (var ctx = _repositoryFactory())
			{
				// The range only chooses the table. The row is found by id, its stored addresses
				// are never compared with range, and the returned info echoes the range passed in.
				if (range.CoversSingleAddress)
				{
					var entry = ctx.LocalBlacklistIPAddresses.FirstOrDefault(x => x.LocalBlacklistIPAddressID == id);

					if (entry != null)
					{
						entry.Description = newDescription;
						ctx.SaveChanges();
						ctx.Entry(entry).Reload();
						return new ListEntryInfo(entry.LocalBlacklistIPAddressID, range, newDescription);
					}
					else
						return null;
				}
				else
				{
					var entry = ctx.LocalBlacklistIPAddressRanges.FirstOrDefault(x => x.LocalBlacklistIPAddressRangeID == id);

					if (entry != null)
					{
						entry.Description = newDescription;
						ctx.SaveChanges();
						ctx.Entry(entry).Reload();
						return new ListEntryInfo(entry.LocalBlacklistIPAddressRangeID, range, newDescription);
					}
					else
						return null;
				}
			}
		}

		/// <summary>
		/// True only for an identical stored entry. An address inside a blacklisted range, or a
		/// range with the same start but a different end, gives false.
		/// </summary>
		public bool IsExactlyBlacklisted(IPRange range)
		{
			using (var ctx = _repositoryFactory())
			{
				if (range.CoversSingleAddress)
				{
					var address = range.FirstAddress.ToString();
					return ctx.LocalBlacklistIPAddresses.Any(x => x.IPAddress == address);
				}
				else
				{
					var startAddress = range.FirstAddress.ToString();
					var endAddress = range.LastAddress.ToString();
					return ctx.LocalBlacklistIPAddressRanges
						.Any(x => x.StartIPAddress == startAddress && x.EndIPAddress == endAddress);
				}
			}
		}

		public void RemoveManyBlacklistEntries(Tuple<Guid, bool>[] idAndIsSingle)
		{
			bool anythingRemoved = false;
			using (var ctx = _repositoryFactory())
			{
				// Each tuple's bool selects the address table when true and the range table when
				// false. An id looked up in the table that does not hold it is skipped silently.
				foreach (var t in idAndIsSingle)
				{
					var id = t.Item1;
					var isSingle = t.Item2;

					if (isSingle)
					{
						var entry = ctx.LocalBlacklistIPAddresses.FirstOrDefault(x => x.LocalBlacklistIPAddressID == id);
						if (entry != null)
						{
							ctx.LocalBlacklistIPAddresses.Remove(entry);
							anythingRemoved = true;
						}
					}
					else
					{
						var entry = ctx.LocalBlacklistIPAddressRanges.FirstOrDefault(x => x.LocalBlacklistIPAddressRangeID == id);
						if (entry != null)
						{
							ctx.LocalBlacklistIPAddressRanges.Remove(entry);
							anythingRemoved = true;
						}
					}
				}

				// Changes are saved once, and only if at least one row was removed, so an empty
				// array or unknown ids cause no write.
				if (anythingRemoved)
				{
					ctx.SaveChanges();
				}
			}
		}
	}
}
