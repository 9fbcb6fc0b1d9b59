using System;
using System.Linq;
using Obvilin.Client.LocalDatabase;
using Obvilin.ClientCommon.Core;
using Obvilin.ProviderInterface;

namespace Obvilin.Client.Repository
{
    /// <summary>
    /// The global blacklist as last downloaded: single addresses, each enabled while its entry is
    /// younger than the number of days the settings allow (UseGlobalBlackListDays; 0 uses none).
    /// </summary>
    internal class GlobalBlacklistRepository : IInternalBlacklistRepository
    {
        private readonly RepositoryFactory _repositoryFactory;

        public GlobalBlacklistRepository(RepositoryFactory repositoryFactory)
        {
            if (repositoryFactory == null) throw new ArgumentNullException(nameof(repositoryFactory));
            _repositoryFactory = repositoryFactory;
        }

        /// <summary>
        /// Enables the entries of the last useDays days and disables the older ones; true when any
        /// entry changed.
        /// </summary>
        public bool UpdateEnabled(int useDays)
        {
            DateTime oldest = DateTime.UtcNow.AddDays(-useDays);
            bool changed = false;
            using (var db = _repositoryFactory())
            {
                foreach (var entry in db.GlobalBlacklistIPAddresses.ToArray())
                {
                    bool enabled = useDays > 0 && entry.Timestamp >= oldest;
                    if (entry.Enabled == enabled)
                        continue;
                    entry.Enabled = enabled;
                    changed = true;
                }
                if (changed)
                    db.SaveChanges();
            }
            return changed;
        }

        /// <summary>
        /// The list holds single addresses, so only a single-address range can be on it.
        /// </summary>
        public bool IsExactlyBlacklisted(IPRange range)
        {
            if (!range.CoversSingleAddress)
                return false;
            string address = IPInterning.ToString(range.FirstAddress);
            using (var db = _repositoryFactory())
            {
                return db.GlobalBlacklistIPAddresses.Any(x => x.Enabled && x.IPAddress == address);
            }
        }

        /// <summary>
        /// The downloaded entries replace the stored list as a whole.
        /// </summary>
        public void UpdateWithGlobalBlacklistEntriesAndCleanOutOldEntries(GlobalBlacklistIPAddress[] entries)
        {
            using (var db = _repositoryFactory())
            {
                db.GlobalBlacklistIPAddresses.RemoveRange(db.GlobalBlacklistIPAddresses.ToArray());
                db.GlobalBlacklistIPAddresses.AddRange(entries);
                db.SaveChanges();
            }
        }

        public GlobalBlacklistIPAddress[] GetGlobalBlacklistAddresses()
        {
            using (var db = _repositoryFactory())
            {
                return db.GlobalBlacklistIPAddresses.Where(x => x.Enabled).ToArray();
            }
        }

        public ListEntryInfo[] GetBlacklistRangesAndAddresses()
        {
            return GetGlobalBlacklistAddresses()
                .Select(x => new { Entry = x, Address = IPInterning.TryParse(x.IPAddress) })
                .Where(x => x.Address != null)
                .Select(x => new ListEntryInfo(x.Entry.GlobalBlacklistIPAddressID, new IPRange(x.Address, x.Address), x.Entry.ResolvedHostname))
                .ToArray();
        }
    }
}
