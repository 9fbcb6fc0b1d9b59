/*
 * Contract for a named operation run against a LocalDatabase with a SqliteConnection; it returns a
 * success flag asynchronously and writes messages to a string logger.
 */
using Microsoft.Data.Sqlite;
using System;
using System.Threading.Tasks;

namespace Obvilin.Core.Common.LocalDatabase
{
  /// <summary>
  /// Because TDatabase is contravariant, an operation written for a base database type can be used
  /// where a derived database type is expected.
  /// </summary>
  internal interface ILocalDatabaseOperation<in TDatabase> where TDatabase : LocalDatabase
  {
    string OperationName { get; }

    Task<bool> Perform(TDatabase database, SqliteConnection connection, Action<string> logger);
  }
}
