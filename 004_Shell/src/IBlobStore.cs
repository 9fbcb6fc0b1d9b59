/*
 * Async keyed blob load and save, plus an optional credential-pair lookup by Guid.
 */
using System;
using System.Threading.Tasks;

internal interface IBlobStore
{
    Task<byte[]?> LoadBlobAsync(string key);
    Task<(string, string)?> FindCredentialsAsync(Guid id);
    Task SaveBlobAsync(string key, string name, byte[] data);
}
