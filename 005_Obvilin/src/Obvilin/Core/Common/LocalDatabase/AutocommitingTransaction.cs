namespace Obvilin.Core.Common.LocalDatabase
{
  using System;
  using JetBrains.Annotations;

  /// <summary>
  /// Wraps a <see cref="TransactionStackTransaction"/> that is committed and disposed when this instance is disposed.
  /// </summary>
  internal class AutocommitingTransaction : IDisposable
  {
    [NotNull]
    private TransactionStackTransaction _transactionStackTransaction;

    public AutocommitingTransaction(TransactionStackTransaction transactionStackTransaction)
    {
      _transactionStackTransaction = transactionStackTransaction;
    }

    /// <inheritdoc />
    public void Dispose()
    {
      // Disposing always commits, even when the using block is left by an exception, so callers
      // must not rely on a rollback when something fails. The commit comes before the dispose.
      _transactionStackTransaction.Commit();
      _transactionStackTransaction.Dispose();
    }
  }
}
