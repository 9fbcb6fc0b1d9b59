/*
 * Wraps either a real SQLite transaction or a placeholder for a nested one, and reports completion
 * through a callback supplied by its creator. The real form records itself as the connection's
 * transaction when constructed and clears that record on Commit and on Dispose. The placeholder
 * form only runs the callback. Dispose must be called even after Commit, because only Dispose runs
 * the callback that lets the owner pop its stack.
 */
using System;
using System.Data.Common;
using System.Threading;
using Microsoft.Data.Sqlite;

namespace Obvilin.Core.Common.LocalDatabase;

/// <summary>
/// An SQLite transaction that is part of a series of nested transactions that
/// may pretend to be separate transactions even though they're not. Dispose is
/// required even if you called Commit.
/// </summary>
internal class TransactionStackTransaction : IDisposable
{
	private readonly Action _whenDone;
	/// <summary>
	/// Null for a nested placeholder, in which case Commit and Dispose leave SQLite alone.
	/// </summary>
	private readonly (SqliteConnection sqliteConnection, SqliteTransaction sqliteTransaction)? _actual;
	private Boolean _isDone = false;
	private Timer? _debugTimer;
	private String? _fullStackTraceForAbandonment;

	public TransactionStackTransaction(SqliteConnection sqliteConnection, SqliteTransaction sqliteTransaction, Action whenDone)
	{
		_whenDone = whenDone;
		_actual = (sqliteConnection, sqliteTransaction);
		SqliteConnectionSideLogging.SetTransaction(sqliteConnection, sqliteTransaction);
	}

	public TransactionStackTransaction(Action whenDone)
	{
		_whenDone = whenDone;
		_actual = null;
	}

	public void Commit()
	{
		if (_actual!=null)
		{
			var (conn, transaction) = _actual.Value;
			transaction.Commit();
			SqliteConnectionSideLogging.SetNoTransaction(conn);
		}
	}

	public void Dispose()
	{
		if (_actual!=null)
		{
			var (conn, transaction) = _actual.Value;
			// Disposing a SQLite transaction that was never committed rolls it back, so Dispose
			// without Commit discards the work.
			transaction.Dispose();
			SqliteConnectionSideLogging.SetNoTransaction(conn);
		}

		_isDone = true;
		var debugTimer = _debugTimer;
		if (debugTimer != null)
		{
			debugTimer.Change(Timeout.Infinite, Timeout.Infinite);
			debugTimer.Dispose();
		}
		
		_whenDone();
	}

	public void StartAbandonmentDebugTimer(String fullStackTrace)
	{
	}

	private void OnTimer(Object? state)
	{
		if (!_isDone)
		{
			throw new Exception($"Transaction abandoned in {(_actual.HasValue ? "sub-transaction in a non-closed parent transaction because it is never Disposed Commit()ed" : "transaction never closed either through Dispose or Commit()")}. Place that created this transaction: {_fullStackTraceForAbandonment}");
		}
	}
}
