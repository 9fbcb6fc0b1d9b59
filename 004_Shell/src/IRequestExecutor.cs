/*
 * Runs a named item or a record submission asynchronously; either result may be null.
 */
using System.Threading.Tasks;

internal interface IRequestExecutor
{
    Task<MessageWrapper?> ExecuteAsync(NamedItem item);
    Task<LicenseMessage?> ExecuteQueryAsync(RecordSubmission submission);
}
