/*
 * Lets code open a TDatabase without naming a file: the two-argument Open passes DefaultFilename
 * to the subclass's three-argument Open.
 */
namespace Obvilin.Core.Common.LocalDatabase
{
    abstract class LocalDatabaseFactory<TDatabase> where TDatabase : LocalDatabase
    {
        public abstract string DefaultFilename { get; }
        public abstract TDatabase Open(FolderPath folderLocation, string filename, Microsoft.Extensions.Logging.ILogger logger);
        public TDatabase Open(FolderPath folderLocation, Microsoft.Extensions.Logging.ILogger logger)
        {
            return Open(folderLocation, DefaultFilename, logger);
        }
    }
}
