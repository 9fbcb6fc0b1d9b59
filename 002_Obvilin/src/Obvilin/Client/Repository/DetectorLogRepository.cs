/*
 * Stores and reads detector log rows through a database context that the repository factory
 * creates fresh for each call and that is disposed when the call ends. Inserts add one or many
 * rows and save them with a single save. Reads keep rows whose log time falls within an inclusive
 * range, optionally narrowed further, and load the results into memory before the context is
 * disposed.
 */
using Obvilin.ClientCommon.WPF;
using Obvilin.ClientCommon.WPF.RadarModels;
using Obvilin.Client.LocalDatabase;
using Obvilin.Protocol;
using Obvilin.ProviderInterface.Common;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;

namespace Obvilin.Client.Repository
{
	public class DetectorLogRepository
	{
        private readonly RepositoryFactory _repositoryFactory;

        public DetectorLogRepository(RepositoryFactory repositoryFactory)
        {
            // Rejecting null here means later Invoke calls never run on a missing factory.
            if (repositoryFactory == null) throw new ArgumentNullException("repositoryFactory");

            _repositoryFactory = repositoryFactory;
        }

        #region Methods

        private static object _locker = new object();
        /// <summary>
        /// Inserts a detector log to the database
        /// </summary>
        public void InsertDetectorLog(DetectorLog detectorLog)
        {
            using (var ctx = _repositoryFactory.Invoke())
            {
                ctx.DetectorLogs.Add(detectorLog);                    
                ctx.SaveChanges();
            }                
        }

        public void BatchInsertDetectorLog(DetectorLog[] detectorLogs)
        {            
            using (var ctx = _repositoryFactory.Invoke())
            {
                foreach (var detectorLog in detectorLogs)
                {
                    ctx.DetectorLogs.Add(detectorLog);
                }
                // One save writes every added row; an empty array saves nothing, while a null
                // array throws in the foreach.
                ctx.SaveChanges();
            }
        }

        public List<DetectorLogAccountIPAddress> GetAllLogs(DateTime from, DateTime to)
        {
            using (var ctx = _repositoryFactory.Invoke())
            {
                // ToList runs the query inside the using block, because a deferred query
                // enumerated after disposal would fail; only three columns are projected.
                return ctx.DetectorLogs.Where(f => f.LogTime >= from && f.LogTime <= to).Select
                    (
                        row => new DetectorLogAccountIPAddress
                        {
                            Account = row.Account,
                            FromIPAddress = row.FromIPAddress,
                            Success = row.Success
                        }
                    ).ToList();
            }
        }

        public void CreateTestData(int count)
        {
            Random random = new Random();
            // Rows start twenty days back and are spaced one minute apart, so row i=3 lands at
            // start plus 3 minutes plus 0–59 random seconds.
            DateTime logtime = DateTime.Now.AddDays(-20);

            using (var ctx = _repositoryFactory.Invoke())
            {
                // With change detection and validation off, adding many entities is cheaper, and
                // Add still marks each one for insertion on save.
                ctx.Configuration.AutoDetectChangesEnabled = false;
                ctx.Configuration.ValidateOnSaveEnabled = false;

                for (int i = 0; i < count; i++)
                {
                    // Next(0, 10) yields account0 to account9, and Next(1, 8) below yields
                    // addresses ending .1 to .7.
                    var account = "account" + random.Next(0, 10);

                    DetectorLog d = new DetectorLog();
                    d.DetectorLogID = Guid.NewGuid();
                    
                    d.Account = account;                  
                    d.DetectorType = "detectortest";
                    d.Domain = "domain_test";
                    d.FromIPAddress = "127.0.0." + random.Next(1, 8);
                    d.LogTime = logtime.AddMinutes(i).AddSeconds(random.Next(0, 60));
                    // Roughly 30% of rows are marked successful and about half are remote
                    // interactive logins.
                    d.Success = random.NextDouble() < 0.3 ? true : false;
                    d.WinlogonLogonType = random.NextDouble() < 0.5 ? (int)DetectorWinlogonMessageType.RemoteInteractiveLogin : (int)DetectorWinlogonMessageType.NetworkConnectionLogin;
                    ctx.DetectorLogs.Add(d);
                }
                ctx.SaveChanges();
            }
        }

        public DetectorLog[] GetLogsByFilter(string IP, string Account, DateTime dateFrom, DateTime dateTo, bool? TrackLoginOK)
        {
            using (var ctx = _repositoryFactory.Invoke())
            {
                // Conditions are chained onto one IQueryable, so they combine into a single
                // database query that runs at ToArray.
                IQueryable<DetectorLog> query = ctx.DetectorLogs.Where(f => f.LogTime >= dateFrom && f.LogTime <= dateTo);

                if (!string.IsNullOrEmpty(IP))
                    query = query.Where(p => p.FromIPAddress == IP);

                if (!string.IsNullOrEmpty(Account))
                {
                    // This marker string selects rows with no account; a null or empty Account
                    // skips account filtering entirely.
                    if (Account == Strings.DETECTORS_ACCOUNT_NOTGIVEN)
                        query = query.Where(p => p.Account == null);
                    else
                        query = query.Where(p => p.Account == Account);
                }

                // A null TrackLoginOK returns both successful and failed logins.
                if (TrackLoginOK.HasValue)
                    query = query.Where(p => p.Success == TrackLoginOK.Value);

                return query.ToArray();
            }
        }

        #endregion
    }
}
