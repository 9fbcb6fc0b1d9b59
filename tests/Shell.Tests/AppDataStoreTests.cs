using System;
using System.IO;
using System.Threading.Tasks;
using Dapper;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;

namespace Shell.Tests
{
    // The store's table and column names are hidden strings (placeholders here), so rows are
    // counted with plain SQL on the file rather than read back through the store's records.
    public class AppDataStoreTests : IDisposable
    {
        readonly string _folder = Path.Combine(Path.GetTempPath(), "appdatastore-" + Guid.NewGuid().ToString("N"));

        async Task<AppDataStore> Open()
        {
            Directory.CreateDirectory(_folder);
            var store = new AppDataStore(new FolderPath(_folder), "settings.db", NullLogger.Instance);
            await store.Initialize(NullLoggerFactory.Instance);
            return store;
        }

        long Rows(string table)
        {
            using var connection = new SqliteConnection("Data Source=" + Path.Combine(_folder, "settings.db"));
            return connection.ExecuteScalar<long>("SELECT COUNT(*) FROM " + table);
        }

        public void Dispose()
        {
            SqliteConnection.ClearAllPools();
            try { Directory.Delete(_folder, true); } catch (IOException) { }
        }

        [Fact]
        public async Task ASettingIsOneRowPerKeyWhateverItsType()
        {
            var store = await Open();
            store.SetStringSetting("theme", "Dark");
            store.SetStringSetting("theme", "Bright");
            store.SetBoolSetting("theme", true);
            store.SetBytesSetting("key", new byte[] { 0x00, 0xAB });

            await Open();

            Assert.Equal(2, Rows(AppDataStore.SettingsTable.TableName));
        }

        [Fact]
        public async Task AccountRowsAreNumberedAndDeletedById()
        {
            var store = await Open();
            long first = store.InsertAccountData(new byte[] { 1 });
            long second = store.InsertAccountData(new byte[] { 2 });
            store.UpdateAccountData(first, new byte[] { 9 });
            store.DeleteAccount(second);

            Assert.Equal(first + 1, second);
            Assert.Single(store.LoadAccounts());
        }

        [Fact]
        public async Task ASetSettingNeverSavedReadsBackEmpty()
        {
            var store = await Open();

            Assert.Empty(store.GetSettings().LoggingFlags);
            Assert.Empty(store.GetSettings().EndpointsToAutoOpen);
        }

        [Fact]
        public void StoredTimesCountFromTheEpochInUtcOnly()
        {
            var time = new DateTime(2024, 5, 6, 7, 8, 9, DateTimeKind.Utc);
            Assert.Equal(time, AppDataStore.FromTicksSinceEpoch(AppDataStore.ToTicksSinceEpoch(time)));
            Assert.Equal(0, AppDataStore.ToTicksSinceEpoch(new DateTime(2020, 1, 1, 0, 0, 0, DateTimeKind.Utc)));
            Assert.ThrowsAny<ArgumentException>(() => AppDataStore.ToTicksSinceEpoch(new DateTime(2024, 5, 6, 7, 8, 9, DateTimeKind.Local)));
        }

        [Fact]
        public void AQueryScopeEndedKeepsItsTimeInTheDump()
        {
            var timings = new TimingTree();
            using (timings.GetRoot().AddChild("select")) { }
            string Select() => Array.Find(timings.Dump(true).Split('\n'), line => line.Contains("select="));

            var ended = Select();
            System.Threading.Thread.Sleep(50);

            Assert.Equal(ended, Select());
        }
    }
}
