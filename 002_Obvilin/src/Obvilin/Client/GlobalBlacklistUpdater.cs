/*
 * Replaces the local global-blacklist table with entries from a web-service result and then
 * publishes a "GlobalBlacklist" change event. Updates run through a serialized task queue, so
 * overlapping results are applied one after another.
 */
using System.Linq;

using Obvilin.Client.LocalDatabase;
using Obvilin.Client.Repository;
using Obvilin.ClientCommon.Core;
using Obvilin.Common.BackendTypes;

namespace Obvilin.Client
{
    class GlobalBlacklistUpdater
    {
        private Universe _universe;

        /// <summary>
        /// Every update is queued here, so repository writes for successive results do not
        /// interleave.
        /// </summary>
        readonly SerializedTaskQueue _stq;

        public GlobalBlacklistUpdater(Universe universe)
        {
            _universe = universe;

            _stq = new SerializedTaskQueue();
        }

        /// <summary>
        /// Maps one transfer record to a row. Each row is enabled, gets a fresh GUID and uses "??"
        /// as its region code, with the location text going into the description.
        /// </summary>
        private GlobalBlacklistIPAddress TranslateWebServiceResult(GlobalBlacklistInfoTransfer_v1 t)
        {
            var ipa = new GlobalBlacklistIPAddress
            {
                BlockCount = t.BlockCount,
                ComputerCount = t.ComputerCount,
                CustomerCount = t.CustomerCount,
                Enabled = true,
                GeographicRegionCode = "??",
                GeographicRegionDescription = t.GeographicLocation,
                IPAddress = t.IPAddress,
                ResolvedHostname = t.Hostname,
                Score = t.Score,
                Timestamp = t.Timestamp,
                GlobalBlacklistIPAddressID = System.Guid.NewGuid()
            };
            return ipa;
        }

        public void UpdateFromWebServiceResult(GlobalBlacklistInfoTransfer_v1[] globalBlacklistInfoTransferV1)
        {
            // The work is queued rather than run inline, so this method may return before the
            // repository is updated. The event is sent only after the write completes.
            _stq.RunBrief("Update global blacklist from web service result", () =>
            {
                var repositoryFactory = _universe.RepositoryFactory;

                var repository = new GlobalBlacklistRepository(repositoryFactory);
                repository.UpdateWithGlobalBlacklistEntriesAndCleanOutOldEntries(globalBlacklistInfoTransferV1.Select(TranslateWebServiceResult).ToArray());

                var ev = new BlacklistRecommendationsChangedServiceEvent("GlobalBlacklist");
                _universe.ServiceEventsPublisher.SendEvent(ev);
            });
        }


    }
}
