/*
 * Stores and looks up pardon records, each tied to an IP address and a timestamp. Every method
 * opens its own context from the injected factory and disposes it before returning, so no context
 * is shared between calls.
 */
using System;
using System.Linq;
using System.Net;

namespace Obvilin.Client.Repository
{ 
    /// <summary>
    /// Provides methods for persisting pardon data into and loading from the ObvilinLocalDB database.
    /// </summary>
    public class PardonRepository
    {
        private readonly RepositoryFactory _repositoryFactory;

        public PardonRepository(RepositoryFactory repositoryFactory)
        {
            if (repositoryFactory == null) throw new ArgumentNullException("repositoryFactory");

            _repositoryFactory = repositoryFactory;
        }


        public LocalDatabase.Pardon GetLatestPardonForIPAddress(IPAddress ipAddress)
        {
            using (var ctx = _repositoryFactory())
            {
                // The address is turned into a string before the query, because pardons are
                // matched by their stored string form.
                string ipa = ipAddress.ToString();
                var pardonsForIP = ctx.Pardons.Where(p => p.IPAddress == ipa);

                // Returns the newest pardon by timestamp, or null when the address has none.
                return pardonsForIP.OrderByDescending(p => p.Timestamp).FirstOrDefault();
            }
        }
        public LocalDatabase.Pardon[] GetPardonsAfterDate(DateTime dt)
        {
            using (var ctx = _repositoryFactory())
            {
                // The bound is inclusive. ToArray runs the query before the context is disposed.
                return ctx.Pardons.Where(t => t.Timestamp >= dt).ToArray();
            }
        }
        public void AddPardon(LocalDatabase.Pardon p)
        {
            using (var ctx = _repositoryFactory())
            {
                ctx.Pardons.Add(p);
                // Without this call the added row is dropped when the context is disposed.
                ctx.SaveChanges();
            }
        }
    }
}
