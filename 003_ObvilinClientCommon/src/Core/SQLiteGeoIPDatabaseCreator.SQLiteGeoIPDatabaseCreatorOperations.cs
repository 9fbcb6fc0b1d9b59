/*
 * Builds a new GeoIP SQLite file. The constructor creates the schema and writes the single
 * metadata row. WriteRanges then bulk-inserts ranges and rebuilds per-country totals inside one
 * transaction. Dispose releases the connection. The tables and columns are exactly those that
 * SQLiteGeoIPDatabase reads back.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SQLite;

namespace Obvilin.ClientCommon.Core {
  internal class SQLiteGeoIPDatabaseCreatorOperations : IDisposable {
    private readonly String _databaseFilename;
    private SQLiteConnection _liteConnection;

    /// <summary>
    /// Opening creates the file if absent. CREATE TABLE fails if the tables already exist, so the
    /// file must be new, which the GUID name from SQLiteGeoIPDatabaseCreator provides. The import
    /// date is stored as text with milliseconds and a trailing Z.
    /// </summary>
    public SQLiteGeoIPDatabaseCreatorOperations (string databaseFilename, string fingerprint, string description, System.DateTime importDateTimeUTC) {
      _databaseFilename = databaseFilename;
      var connectionStringBuilder = new SQLiteConnectionStringBuilder {
        DataSource = databaseFilename
      };
      _liteConnection = new SQLiteConnection (connectionStringBuilder.ToString());

      //open connection
      _liteConnection.Open();

      // startAddress is an INTEGER PRIMARY KEY, so two ranges with the same start address cannot
      // both be inserted.
      const string rangesTableCmdText = @"CREATE TABLE geoRanges (
    startAddress INTEGER PRIMARY KEY,
    addressCount INTEGER NOT NULL,
    countryCode TEXT
);
CREATE TABLE metadata (fingerprint TEXT, description TEXT, importDate TEXT);
CREATE TABLE countryStatistics (countryCode TEXT PRIMARY KEY, ipCount INTEGER, rangeCount INTEGER)";
      using(var tablesCommand = _liteConnection.CreateCommand()) {
        tablesCommand.CommandText = rangesTableCmdText;
        tablesCommand.ExecuteNonQuery();
      }

      //Index the country code column up front rather than after the data is in
      string rangesCountryCodeIndexText = @"CREATE INDEX rangesCountryIndex ON geoRanges ( countryCode )";
      using(var indexCommand = _liteConnection.CreateCommand()) {
        indexCommand.CommandText = rangesCountryCodeIndexText;
        indexCommand.ExecuteNonQuery();
      }

      //metadata
      //fingerprint, description
      string metadataCommandText = "INSERT INTO metadata(fingerprint, description, importDate) VALUES(@fingerprint, @description, @importDate)";
      using (var metadataCommand = _liteConnection.CreateCommand()) {
        metadataCommand.CommandText = metadataCommandText;
        metadataCommand.Parameters.AddWithValue ("@fingerprint", fingerprint);
        metadataCommand.Parameters.AddWithValue ("@description", description);
        metadataCommand.Parameters.AddWithValue ("@importDate", importDateTimeUTC.ToString("yyyy-MM-ddTHH:mm:ss.fffZ"));
        metadataCommand.ExecuteNonQuery();
      }
    }

    /// <summary>
    /// Binds parameters to one prepared command and rebinds them per row. If any insert throws,
    /// Commit is never reached and disposing the transaction discards every row from this call.
    /// Returns the number of rows inserted by this call only.
    /// </summary>
    public int WriteRanges (IEnumerable<IPCountryAndCompactRangeV4> ranges) {
      int countWrotenA = 0;
      using (var transaction = _liteConnection.BeginTransaction()) {
        string rangesInsertWithParams = "INSERT INTO geoRanges(startAddress, addressCount, countryCode) VALUES(@startAddress, @addressCount, @countryCode)";
        var rangeInsertCommand = _liteConnection.CreateCommand();
        rangeInsertCommand.CommandText = rangesInsertWithParams;
        var countryCodeParam = rangeInsertCommand.Parameters.Add ("@countryCode", System.Data.DbType.String);
        var startParam = rangeInsertCommand.Parameters.Add ("@startAddress", System.Data.DbType.Int64);
        var addressCountParam = rangeInsertCommand.Parameters.Add ("@addressCount", System.Data.DbType.Int64);
        
        rangeInsertCommand.Prepare();

        foreach (var rangeItem in ranges) {
          countryCodeParam.Value = rangeItem.CountryCode;
          startParam.Value = rangeItem.IPCompactRangeV4.StartAddress;
          addressCountParam.Value = rangeItem.IPCompactRangeV4.AddressCount;
          rangeInsertCommand.ExecuteNonQuery();
          countWrotenA++;
        }
        using (var statisticsCommand = _liteConnection.CreateCommand()) {
          // Totals are rebuilt from the whole table each time, so repeated calls stay consistent.
          // For example, two US rows of 256 and 512 addresses give US, 768, 2.
          statisticsCommand.CommandText = "DELETE FROM countryStatistics; INSERT INTO countryStatistics SELECT countryCode, SUM(addressCount), COUNT(*) FROM geoRanges GROUP BY countryCode";
          statisticsCommand.ExecuteNonQuery();
        }
        transaction.Commit();
      }
      return countWrotenA;
    }

    public string DatabaseFilename {
      get { return _databaseFilename; }
    }

    /// <summary>
    /// Nulls the field after disposing, so a second call does nothing.
    /// </summary>
    public void Dispose() {

      //effectively dispose connection,
      // if still open it's because of an exception condition
      if(_liteConnection != null) {
        if(_liteConnection.State == System.Data.ConnectionState.Open) {
          _liteConnection.Close();
        }
        _liteConnection.Dispose();
        _liteConnection = null;
        GC.Collect();
        GC.WaitForPendingFinalizers();
      }
    }
  }
}
