/*
 * Defines a named step run against a local SQLite database over an open connection; it returns a
 * bool asynchronously and logs through a callback.
 */
using System;
using System.Threading.Tasks;
using Microsoft.Data.Sqlite;

namespace Obvilin.Core.Common.LocalDatabase;

internal interface ILocalDatabaseOperation<in TDatabase> where TDatabase : LocalDatabase
{
	string OperationName { get; }
		
	Task<bool> Perform(TDatabase database, SqliteConnection connection, Action<string> logger);
}
