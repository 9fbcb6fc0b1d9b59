/*
 * Wraps a stack transaction so that disposing it, for example at the end of a using block, first
 * commits and then disposes that transaction.
 */
namespace Obvilin.Core.Common.LocalDatabase;

internal class AutocommitingTransaction : IDisposable
{
    private TransactionStackTransaction _transactionStackTransaction;

    public AutocommitingTransaction(TransactionStackTransaction transactionStackTransaction)
    {
        _transactionStackTransaction = transactionStackTransaction;
    }

    public void Dispose()
    {
        _transactionStackTransaction.Commit();
        _transactionStackTransaction.Dispose();
    }
}
