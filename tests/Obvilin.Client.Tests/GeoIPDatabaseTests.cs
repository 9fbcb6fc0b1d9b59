using System;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Net;
using Obvilin.ClientCommon.Core;
using Xunit;

namespace Obvilin.Client.Tests
{
    public class GeoIPDatabaseTests
    {
        private static IPCountryAndCompactRangeV4 Range(string country, string first, string last)
        {
            Func<string, uint> number = a => IPAddress.Parse(a).GetAddressBytes().Aggregate(0u, (n, b) => n << 8 | b);
            return new IPCountryAndCompactRangeV4(country, IPCompactRangeV4.FromStartAndEndAddresses(number(first), number(last)));
        }

        [Fact]
        public void CountryOfAnAddressIsFoundInADatabaseTheCreatorBuilt()
        {
            string file;
            using (var operations = new SQLiteGeoIPDatabaseCreator().CreateDatabase("fp1", "test ranges", new DateTime(2024, 3, 1, 0, 0, 0, DateTimeKind.Utc)))
            {
                file = operations.DatabaseFilename;
                Assert.Equal(3, operations.WriteRanges(new[] { Range("SE", "203.0.113.0", "203.0.113.255"), Range("SE", "192.0.2.0", "192.0.2.127"), Range("US", "198.51.100.0", "198.51.100.255") }));
            }
            try
            {
                var connection = new SQLiteConnection(new SQLiteConnectionStringBuilder { DataSource = file, FailIfMissing = true }.ToString());
                connection.Open();
                var database = new SQLiteGeoIPDatabase(connection, disposeWhenDone: true);

                var address = IPAddress.Parse("192.0.2.100");
                Assert.Equal("SE", database.AllEntriesCollectedByCountry.Single(c => c.Value.Contains(address)).Key);
                Assert.False(database.AllEntriesCollectedByCountry.Any(c => c.Value.Contains(IPAddress.Parse("192.0.2.128"))));
                Assert.Equal("fp1", database.Fingerprint);
                Assert.Equal(384u, database.FactsByCountry["SE"].IPCount);
                Assert.Equal(2u, database.FactsByCountry["SE"].RangeCount);
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void RangesWithoutACountryAreSkippedWhenLoading()
        {
            string file;
            using (var operations = new SQLiteGeoIPDatabaseCreator().CreateDatabase("fp2", "test ranges", new DateTime(2024, 3, 1, 0, 0, 0, DateTimeKind.Utc)))
            {
                file = operations.DatabaseFilename;
                operations.WriteRanges(new[] { Range(null, "10.0.0.0", "10.0.0.255"), Range("SE", "203.0.113.0", "203.0.113.255") });
            }
            try
            {
                var connection = new SQLiteConnection(new SQLiteConnectionStringBuilder { DataSource = file, FailIfMissing = true }.ToString());
                connection.Open();
                var database = new SQLiteGeoIPDatabase(connection, disposeWhenDone: true);

                Assert.Equal(new[] { "SE" }, database.AllEntriesCollectedByCountry.Keys);
                Assert.Equal(256u, database.FactsByCountry["SE"].IPCount);
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}
