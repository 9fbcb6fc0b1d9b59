/*
 * Starts a new GeoIP database file named by a fresh GUID plus ".sqlite", a relative path resolved
 * against the current directory. The caller owns the returned operations object and must dispose
 * it.
 */
using System;
using System.Data.Common;
using System.Data.SQLite;

namespace Obvilin.ClientCommon.Core {
  internal class SQLiteGeoIPDatabaseCreator {
    public SQLiteGeoIPDatabaseCreator() {
    }

    public SQLiteGeoIPDatabaseCreatorOperations CreateDatabase (string fingerprint, string description, System.DateTime importDateTimeUTC) {
      string databaseFilename = Guid.NewGuid() + ".sqlite";
      return new SQLiteGeoIPDatabaseCreatorOperations (databaseFilename, fingerprint, description, importDateTimeUTC);
    }
  }
}
