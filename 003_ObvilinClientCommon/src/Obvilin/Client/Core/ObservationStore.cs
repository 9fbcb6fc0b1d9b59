using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reactive.Disposables;
using Obvilin.ClientCommon;
using Obvilin.ClientCommon.Core;
using Obvilin.ProviderInterface;

namespace Obvilin.Client.Core
{
    /// <summary>
    /// The archive of one detector's observations: one SQLite file per detector and UTC month
    /// ("observations/&lt;detector type&gt;_yyyy-MM.sqlite" beside the program), so an observation
    /// is known by its month and its ID in that month's file. Times are stored as UTC ticks; the
    /// extra fields as the bag's XML.
    /// </summary>
    public class ObservationStore
    {
        public interface IDetectorObservationAndID
        {
            IDetectorObservation Observation { get; }
            int ObservationID { get; }
        }

        private class ObservationAndID : IDetectorObservationAndID
        {
            public ObservationAndID(IDetectorObservation observation, int observationID)
            {
                Observation = observation;
                ObservationID = observationID;
            }

            public IDetectorObservation Observation { get; private set; }
            public int ObservationID { get; private set; }
        }

        private const string dbFolderName = "observations";
        private const string extraInfoElementName = "ExtraInfo";
        private const string createTable = "CREATE TABLE IF NOT EXISTS Observations (ID INTEGER PRIMARY KEY AUTOINCREMENT, Timestamp INTEGER NOT NULL, IPAddress TEXT, Success INTEGER NOT NULL, UserName TEXT, ExtraInfo TEXT); CREATE INDEX IF NOT EXISTS IX_Observations_Timestamp ON Observations (Timestamp)";
        private const string selectColumns = "SELECT ID, Timestamp, IPAddress, Success, UserName, ExtraInfo FROM Observations";

        private readonly string _detectorType;
        private readonly string _observationType;
        private readonly DetectorExtraFieldInfo[] _observationFields;
        private readonly string _basePathWithDBFolder;
        private readonly object _writeLock = new object();

        public ObservationStore(string detectorType, string observationType, DetectorExtraFieldInfo[] observationFields, string basePathWithoutDBFolder)
        {
            _detectorType = detectorType;
            _observationType = observationType;
            _observationFields = observationFields;
            _basePathWithDBFolder = Path.Combine(basePathWithoutDBFolder, dbFolderName);
        }

        private string GetFilename(int year, int month)
        {
            return Path.Combine(_basePathWithDBFolder, string.Format(CultureInfo.InvariantCulture, "{0}_{1:D4}-{2:D2}.sqlite", _detectorType, year, month));
        }

        /// <summary>
        /// Null when the month has no file and createIfMissing is false.
        /// </summary>
        private SQLiteConnection Open(int year, int month, bool createIfMissing)
        {
            var filename = GetFilename(year, month);
            if (!File.Exists(filename))
            {
                if (!createIfMissing) return null;
                Directory.CreateDirectory(_basePathWithDBFolder);
            }
            var connection = new SQLiteConnection(new SQLiteConnectionStringBuilder { DataSource = filename, DefaultTimeout = 10000 }.ToString());
            connection.Open();
            using (var cmd = connection.CreateCommand())
            {
                cmd.CommandText = createTable;
                cmd.ExecuteNonQuery();
            }
            return connection;
        }

        /// <summary>
        /// idListener, when given, gets the ID each observation was stored under once all are in.
        /// </summary>
        public void InsertObservation(IDetectorObservation[] observations, Action<IReadOnlyDictionary<IDetectorObservation, int>> idListener = null)
        {
            var ids = new Dictionary<IDetectorObservation, int>();
            lock (_writeLock)
            {
                foreach (var month in observations.GroupBy(o => new { o.UTCTimestamp.Year, o.UTCTimestamp.Month }))
                {
                    using (var connection = Open(month.Key.Year, month.Key.Month, true))
                    using (var transaction = connection.BeginTransaction())
                    {
                        foreach (var observation in month)
                        {
                            using (var cmd = connection.CreateCommand())
                            {
                                cmd.CommandText = "INSERT INTO Observations (Timestamp, IPAddress, Success, UserName, ExtraInfo) VALUES (@Timestamp, @IPAddress, @Success, @UserName, @ExtraInfo); SELECT last_insert_rowid()";
                                cmd.Parameters.AddWithValue("@Timestamp", observation.UTCTimestamp.Ticks);
                                cmd.Parameters.AddWithValue("@IPAddress", observation.SourceIPAddress == null ? null : IPInterning.ToString(observation.SourceIPAddress));
                                cmd.Parameters.AddWithValue("@Success", observation.IsSuccess ? 1 : 0);
                                cmd.Parameters.AddWithValue("@UserName", observation.UserName);
                                cmd.Parameters.AddWithValue("@ExtraInfo", observation.ExtraInfo == null ? null : observation.ExtraInfo.ToXElement(extraInfoElementName).ToString());
                                ids[observation] = Convert.ToInt32(cmd.ExecuteScalar());
                            }
                        }
                        transaction.Commit();
                    }
                }
            }
            if (idListener != null)
            {
                idListener(ids);
            }
        }

        public IDetectorObservation[] GetSpecificObservations(int year, int month, int[] observationIDs)
        {
            var result = new List<IDetectorObservation>();
            using (var connection = Open(year, month, false))
            {
                if (connection == null) return result.ToArray();
                foreach (var chunk in observationIDs.Chunk(500))
                {
                    using (var cmd = connection.CreateCommand())
                    {
                        cmd.CommandText = selectColumns + " WHERE ID IN (" + string.Join(", ", chunk.Select((id, i) => "@ID" + i)) + ")";
                        for (int i = 0; i < chunk.Count; i++)
                        {
                            cmd.Parameters.AddWithValue("@ID" + i, chunk[i]);
                        }
                        result.AddRange(Read(cmd).Select(o => o.Observation));
                    }
                }
            }
            return result.ToArray();
        }

        /// <summary>
        /// Observations from fromUTC to toUTC, both included, latest first; read month by month as
        /// the sequence is walked.
        /// </summary>
        public IEnumerable<IDetectorObservationAndID> QueryStreamObservationsOrderedLateToEarly(DateTime fromUTC, DateTime toUTC)
        {
            for (var month = new DateTime(toUTC.Year, toUTC.Month, 1); month >= new DateTime(fromUTC.Year, fromUTC.Month, 1); month = month.AddMonths(-1))
            {
                using (var connection = Open(month.Year, month.Month, false))
                {
                    if (connection == null) continue;
                    using (var cmd = connection.CreateCommand())
                    {
                        cmd.CommandText = selectColumns + " WHERE Timestamp >= @From AND Timestamp <= @To ORDER BY Timestamp DESC, ID DESC";
                        cmd.Parameters.AddWithValue("@From", fromUTC.Ticks);
                        cmd.Parameters.AddWithValue("@To", toUTC.Ticks);
                        foreach (var observationAndID in Read(cmd))
                        {
                            yield return observationAndID;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The detector's own observations from start to stop (local or UTC times), as the query
        /// the handler makes of them. They are read at once, so the result does not depend on
        /// compositeDisposable.
        /// </summary>
        public IQueryable<TQueryObservation> QueryObservations<TQueryObservation>(DateTime start, DateTime stop, Func<IQueryable<TQueryObservation>, IQueryable<TQueryObservation>> handler, CompositeDisposable compositeDisposable)
            where TQueryObservation : BaseObservation
        {
            var adapter = AllKnownDetectors.GetDetectorByObservationType(_observationType).Adapter;
            var observations = QueryStreamObservationsOrderedLateToEarly(start.ToUniversalTime(), stop.ToUniversalTime())
                .Select(o => (TQueryObservation)adapter.ReadBackObservation(o.Observation))
                .ToArray();
            return handler(observations.AsQueryable());
        }

        private IEnumerable<IDetectorObservationAndID> Read(SQLiteCommand cmd)
        {
            using (var reader = cmd.ExecuteReader())
            {
                while (reader.Read())
                {
                    var observation = new DetectorObservation(
                        reader.IsDBNull(2) ? null : IPInterning.TryParse(reader.GetString(2)),
                        new DateTime(reader.GetInt64(1), DateTimeKind.Utc),
                        reader.GetInt64(3) != 0,
                        reader.IsDBNull(4) ? null : reader.GetString(4),
                        _observationType,
                        _observationFields);
                    if (!reader.IsDBNull(5))
                    {
                        observation.ExtraInfo.PopulateFromXElement(extraInfoElementName, reader.GetString(5));
                    }
                    yield return new ObservationAndID(observation, Convert.ToInt32(reader.GetInt64(0)));
                }
            }
        }
    }
}
