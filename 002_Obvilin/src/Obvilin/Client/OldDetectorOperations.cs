/*
 * Splits a batch of observations by age and sends each part to its own store. Observations from
 * the last 10 days that have a source IP address go to the archiver. Observations from the last 60
 * days are converted to detector logs and batch-inserted into the repository. The generic wrapper
 * builds the converter and the observation type string, then delegates to the worker. A static
 * counter of archived batches triggers a drop of older archive data on every 250th batch.
 */
namespace Obvilin.Client
{
    using System;
    using System.Diagnostics.Eventing.Reader;
    using System.Linq;
    using Obvilin.Client;
    using Obvilin.ClientCommon.WPF;
    using Obvilin.Client.Repository;

    internal class OldDetectorOperations
    {
        private static  int _inserts = 0;

        /// <summary>
        /// This is the cutoff for inserting detector logs: anything older than 60 days before the
        /// current local time is left out.
        /// </summary>
        internal static DateTime GetDetectorLogLimit()
        {
            return DateTime.Now - TimeSpan.FromDays(60);
        }

        /// <summary>
        /// Maps the three known observation types to the type string that DropOlderData receives.
        /// Any other type yields null.
        /// </summary>
        static string GetObservationType<TObservation>() where TObservation : class, IObservation
        {
            var t = typeof(TObservation);
            if (t == typeof(WinlogonObservation))
            {
                return "WinlogonObservation";
            }
            else if (t == typeof(SMTPExchangeObservation))
            {
                return "SMTPExchangeObservation";
            }
            else if (t == typeof(SQLLogonObservation))
            {
                return "SqllogonObservation";
            }
            else
            {
                return null;
            }
        }
        /// <summary>
        /// Builds a fresh converter through the new() constraint. It then calls the worker below
        /// and passes the shared static counter by reference.
        /// </summary>
        protected internal static void OnlyForBootstrapBatchArchiveAndInsertDetectorLogIntoRepository<TObservation, TObservationConverter>(TObservation[] newObservation, DetectorLogRepository r, IDetectorArchiver detectorArchiver)
            where TObservation : class, IObservation
            where TObservationConverter : IObservationConverter<TObservation>, new()
        {
            var observationConverter = new TObservationConverter();
            var observationType = GetObservationType<TObservation>();
            OnlyForBootstrapBatchArchiveAndInsertDetectorLogIntoRepository(newObservation, r, detectorArchiver, observationConverter, observationType, ref _inserts);
        }
        /// <summary>
        /// This 10-day window is used twice: it filters what gets archived, and it sets how far
        /// back DropOlderData keeps archived data.
        /// </summary>
        static readonly TimeSpan _observationDurationForConsideration = TimeSpan.FromDays(10);
        private static DateTime GetArchiveLimit()
        {
            return DateTime.Now - _observationDurationForConsideration;
        }

        internal static void OnlyForBootstrapBatchArchiveAndInsertDetectorLogIntoRepository<TObservation>(
            TObservation[] newObservation, DetectorLogRepository r, IDetectorArchiver detectorArchiver,
            IObservationConverter<TObservation> observationConverter, string observationType, ref int inserts)
            where TObservation : class, IObservation
        {
            var archiveLimit = GetArchiveLimit();
            var detectorLogLimit = GetDetectorLogLimit();
            // Observations older than 10 days, or with a null source IP, are never archived. For
            // example, a 30-day-old observation ends up only in what2, and a 5-day-old one with no
            // IP also ends up only in what2.
            var what1 = newObservation.Where(o => o.LocalTimestamp >= archiveLimit && o.SourceIPAddress != null).ToArray();
            var what2 = newObservation.Where(o => o.LocalTimestamp >= detectorLogLimit).ToArray();
            if (what1.Any())
            {
                detectorArchiver.Archive(what1.Select(a => a.GetArchiveDataFromObservation()).ToArray());
                // The counter counts archived batches, not observations. It is static, so all
                // observation types share it. Older data is dropped after the 250th, 500th and
                // later batches.
                _inserts++;
                if (_inserts % 250 == 0)
                {
                    detectorArchiver.DropOlderData(observationType, DateTime.UtcNow - _observationDurationForConsideration);
                }
            }
            if (what2.Any())
            {
                // Each observation in the 60-day set is converted to a DetectorLog through the
                // converter's method group before the single batch insert.
                r.BatchInsertDetectorLog(what2.Select(
                observationConverter.ConvertObservationToDetectorLog).ToArray());
            }
        }
    }
}
