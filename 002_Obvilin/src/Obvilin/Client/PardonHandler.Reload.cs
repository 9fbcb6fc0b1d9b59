using System.Collections.Generic;
using System.Linq;
using System.Net;
using Obvilin.ClientCommon.WPF;

namespace Obvilin.Client
{
    public partial class PardonHandler
    {
        /// <summary>
        /// Rebuilds the map from the Pardons table; each pardon adds a row, so the latest row of
        /// an address is the one kept.
        /// </summary>
        private void ReloadPardons()
        {
            var pardons = new Dictionary<IPAddress, BanPardon>();
            using (var db = _universe.RepositoryFactory())
            {
                foreach (var row in db.Pardons.OrderBy(p => p.Timestamp).ToArray())
                {
                    BanPardon pardon = row.ToBanPardon();
                    pardons[pardon.IPAddress] = pardon;
                }
            }
            _pardons = pardons;
        }
    }
}
