/*
 * Loads a whole GeoIP SQLite database into memory while the constructor runs, then serves it
 * through read-only dictionaries. It reads three tables: one metadata row, per-country statistics,
 * and the address ranges. The ranges are grouped into one CountryCollector per country code. The
 * table layout matches the one written by SQLiteGeoIPDatabaseCreatorOperations. All data is
 * captured into immutable structures, so after construction the connection is no longer needed.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Data.SQLite;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Xml.Serialization;


namespace Obvilin.ClientCommon.Core {
  internal class SQLiteGeoIPDatabase : IProcessedGeoIPDatabase {
    /// <summary>
    /// The connection must already be open. With disposeWhenDone it is closed and disposed here,
    /// followed by a forced collection that waits for finalizers. Otherwise the caller keeps
    /// ownership.
    /// </summary>
    public SQLiteGeoIPDatabase (SQLiteConnection connectionToAdopt, bool disposeWhenDone = false) {
      // SQL commands
      string metadataSql = "SELECT fingerprint, description, importDate FROM metadata"; //reads fingerprint and description

      // fingerprint
      using(var fpCommand = connectionToAdopt.CreateCommand()) {
        fpCommand.CommandText = metadataSql;
        using(var sqlreader = fpCommand.ExecuteReader()) {
          // Only the first metadata row is read. With no row, fingerprint and description stay
          // null. If the import date fails to parse, it stays DateTime.MinValue.
          if(sqlreader.Read()) {
            _fingerprint = sqlreader.GetString(0);
            _description = sqlreader.GetString(1);
            var importDateStr = sqlreader.GetString(2);
            DateTime importDate;
            DateTime.TryParse (importDateStr, out importDate);
            _importDateTimeUTC = importDate;
          }
        }
      }

      // CountryCodeStatistics
      {
        string countryCodeStatisticsSql = "SELECT countryCode, ipCount, rangeCount FROM countryStatistics";

        using(var ccCommand = connectionToAdopt.CreateCommand()) {
          ccCommand.CommandText = countryCodeStatisticsSql;
          var countryTalliesBuilder = ImmutableDictionary<String, ProcessedGeoIPDatabaseCountryFacts>.Empty.ToBuilder();
          using(var sqlreader = ccCommand.ExecuteReader()) {
            while(sqlreader.Read()) {
              // Rows with a null country code are skipped. Add throws on a repeated code, which
              // the creator's primary key on countryCode rules out.
              if(sqlreader.IsDBNull(0))
                continue;
              var cc = sqlreader.GetString(0);
              var ipCount = (uint) sqlreader.GetInt64(1);
              var rangeCount = (uint) sqlreader.GetInt64(2);
              countryTalliesBuilder.Add (cc, new ProcessedGeoIPDatabaseCountryFacts (ipCount, rangeCount, cc));
            }
          }
          _countryTally = countryTalliesBuilder.ToImmutable();
        }

        // Sorting by country code lets every country's ranges be gathered in one pass, with a
        // single current collector.
        string entriesSql = "SELECT startAddress, addressCount, countryCode FROM geoRanges ORDER BY countryCode"; //countryCode ascending (default)

        using(var entriesCommand = connectionToAdopt.CreateCommand()) {
          entriesCommand.CommandText = entriesSql;
          var allEntriesByCountryBuilder = ImmutableDictionary<String, CountryCollector>.Empty.ToBuilder();
          CountryCollector currentCollector = null;
          string sameAsLastCC = null;
          using(var sqlreader = entriesCommand.ExecuteReader()) {
            while(sqlreader.Read()) {
              long startRaw = sqlreader.GetInt64 (0);
              long countRaw = sqlreader.GetInt64 (1);
              // Drops rows whose start or count lies outside the 32-bit unsigned range of IPv4.
              if(startRaw < uint.MinValue || startRaw > uint.MaxValue || countRaw < uint.MinValue || countRaw > uint.MaxValue)
                continue;
              uint start = (uint)startRaw;
              uint count = (uint)countRaw;
              var cc = sqlreader.IsDBNull (2) ? null : sqlreader.GetString (2); //saved as ASCII
              if(cc == null)
                continue;

              //decide whether need to make new CountryCollector
              if(cc != sameAsLastCC) {
                sameAsLastCC = cc;
                // A new collector starts each time the code changes. For rows DE, DE, US, that
                // gives two collectors, DE holding two ranges.
                currentCollector = new CountryCollector();
                allEntriesByCountryBuilder[sameAsLastCC] = currentCollector;
              }

              //like bucketed map reduce: rows arrive sorted by country code,
              // so each country's ranges are collected together
              currentCollector.Add (start, count);
            }
          }
          _allEntriesCollectedByCountry = allEntriesByCountryBuilder.ToImmutable();
        }

        if(disposeWhenDone) {
          connectionToAdopt.Close();
          connectionToAdopt.Dispose();
          connectionToAdopt = null;
          GC.Collect();
          GC.WaitForPendingFinalizers();
        }
      }
    }

    /// <summary>
    /// FailIfMissing makes opening a nonexistent path throw rather than create an empty database.
    /// </summary>
    private static SQLiteConnection OpenConnection (string filePath)
    {
      var connectionStringBuilder = new SQLiteConnectionStringBuilder {
        DataSource = filePath,
        FailIfMissing = true
      };
      var connection = new SQLiteConnection (connectionStringBuilder.ToString());
      connection.Open();
      return connection;
    }

    private readonly String _fingerprint;
    private readonly String _description;
    private readonly DateTime _importDateTimeUTC;
    private readonly ImmutableDictionary <String, ProcessedGeoIPDatabaseCountryFacts> _countryTally;
    /// <summary>
    /// Maps a country code to all its ranges, built from the geoRanges table.
    /// </summary>
    private readonly IReadOnlyDictionary<String, CountryCollector> _allEntriesCollectedByCountry;

    public string Fingerprint {
      get { return _fingerprint; }
    }
    
    public IReadOnlyDictionary <String, ProcessedGeoIPDatabaseCountryFacts> FactsByCountry {
      get { return _countryTally; }
    }
    public IReadOnlyDictionary<String, CountryCollector> AllEntriesCollectedByCountry {
      get { return _allEntriesCollectedByCountry; }
    }
  }
}
