/*
 * Abstract factory for a LocalDatabase subclass; the two-argument Open passes DefaultFilename to
 * the abstract three-argument Open that subclasses implement.
 */
using Microsoft.Extensions.Logging;
using Obvilin.Core;
using Obvilin.Core.Common;

namespace Obvilin.Core.Common.LocalDatabase;

internal abstract class LocalDatabaseFactory<TDatabase> where TDatabase : LocalDatabase
{
    public TDatabase Open(DirectoryLocation folderLocation, ILogger logger) => Open(folderLocation, DefaultFilename, logger);

    public abstract string DefaultFilename { get; }
    public abstract TDatabase Open(DirectoryLocation folderLocation, string filename, ILogger logger);
}
