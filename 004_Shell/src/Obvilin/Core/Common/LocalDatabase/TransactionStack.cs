/*
 * Keeps at most one real SQLite transaction open on a connection while still allowing
 * BeginTransaction calls to nest. The first begin, or a begin while the connection reports no
 * transaction, opens a real transaction. A begin while one is open pushes a placeholder whose
 * Commit does nothing and whose Dispose only pops the stack, so only the outermost transaction
 * commits or rolls back the work. Each begin logs where it was called from. Disposals must happen
 * in reverse order of begins, because every completion callback pops whatever entry is on top.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.Logging;

namespace Obvilin.Core.Common.LocalDatabase;

/// <summary>
/// Implements a stack of transactions, preventing the same connection to have
/// more than one sqlite transaction running at once, while at the same time
/// getting as close to equal to multiple sqlite transactions nesting.
/// </summary>
internal class TransactionStack
{
	private readonly SqliteConnection _sqliteConnection;
	private readonly ILogger _logger;
	
	/// <summary>
	/// Open transactions with the innermost on top; entries are pushed here and popped by their own
	/// completion callbacks.
	/// </summary>
	public readonly Stack<TransactionStackTransaction> _transactions = new();

	public TransactionStack(SqliteConnection sqliteConnection, ILogger logger)
	{
		_sqliteConnection = sqliteConnection;
		_logger = logger;
	}

	const Boolean _debugLogTransactions = false;

	/// <summary>
	/// The compiler fills the caller attributes, which gives a cheap "file:line member" label; a
	/// full stack trace is captured only when a caller passes a null member name.
	/// </summary>
	public TransactionStackTransaction BeginTransaction([CallerMemberName] string? callerMemberName = null, [CallerLineNumber] int lineNumber = -1, [CallerFilePath] string? filePath = null)
	{
		string? stackTrace;
		if(callerMemberName!=null)
		{
			stackTrace = $"{filePath}:{lineNumber} {callerMemberName}";
		}
		else
		{
			stackTrace = new StackTrace().ToString();
		}
		
		var existingTransaction = SqliteConnectionSideLogging.GetDirectTransactionFromConnection(_sqliteConnection);
		if (existingTransaction != null)
		{
			var tag = SqliteConnectionSideLogging.TagTransaction(existingTransaction);
			_logger.LogInformation("{tag} Existing transaction. This begin: {tag2}", tag, stackTrace);
		}

		// A real transaction starts when the stack is empty or the connection has none. For
		// example, with two entries pushed but no transaction on the connection, a new real one is
		// still opened.
		if ((_transactions.Count == 0) || (existingTransaction == null))
		{
			var sqliteTransaction = _sqliteConnection.BeginTransaction();
			var tag = SqliteConnectionSideLogging.TagTransaction(sqliteTransaction);
			_logger.LogInformation("{tag} BEGIN TRANSACTION. {tag2}", tag, stackTrace);
			// This callback runs from Dispose after the SQLite transaction has been disposed; it
			// pops this entry and logs an error if the connection still reports a transaction
			// afterwards.
			var result = new TransactionStackTransaction(_sqliteConnection, sqliteTransaction, () =>
			{
				_logger.LogInformation("{tag} END TRANSACTION. {tag2}", tag, stackTrace);

				_transactions.Pop();
			
				var newStackTrace = new StackTrace().ToString();

				_logger.LogInformation("{tag} JUST COMMITED / ROLLED BACK SQLITE TRANSACTION. NOW CONTINUING. {tag2} !{tag3}", newStackTrace, tag, stackTrace);

				var afterTransaction = SqliteConnectionSideLogging.GetDirectTransactionFromConnection(_sqliteConnection);
				var afterTag = SqliteConnectionSideLogging.TagTransaction(afterTransaction);
				if (afterTransaction != null)
				{
					_logger.LogError("{tag}", afterTag);
				}
				else
				{
					_logger.LogInformation("{tag}", afterTag);
				}
			});
			result.StartAbandonmentDebugTimer(stackTrace);
			_transactions.Push(result);		
			return result;
		}
		else
		{
			// The nested placeholder touches no SQLite state; its callback only removes it from
			// the stack.
			var result = new TransactionStackTransaction(() =>
			{
				_transactions.Pop();
			});
			result.StartAbandonmentDebugTimer(stackTrace);
			_transactions.Push(result);
			return result;
		}
	}
}
