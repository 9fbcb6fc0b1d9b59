namespace Obvilin.ClientCommon.Core
{
    using System;
    using System.Net;
    using System.Net.Http;
    using System.Threading.Tasks;

    /// <summary>
    /// Asks the update server whether a newer country database than the one with the given MD5
    /// exists: the answer is the new database file (200) or no content (204, or 304).
    /// </summary>
    internal static class MaxMindUpdateFetcher
    {
        /// <summary>
        /// The update server; a setting may point it elsewhere (a stand-in on this machine).
        /// </summary>
        public static string UpdateServer = "https://geoip.service.example/";

        /// <summary>
        /// Null when the database is current; a failed request faults the task.
        /// </summary>
        public static async Task<MaxMindUpdateFile> UpdateDatabaseAsync(string md5)
        {
            using (var client = new HttpClient())
            {
                var uri = new Uri(new Uri(UpdateServer), "api/GeoIP/Update_v1?md5=" + Uri.EscapeDataString(md5 ?? String.Empty));
                using (var response = await client.GetAsync(uri).ConfigureAwait(false))
                {
                    if (response.StatusCode == HttpStatusCode.NoContent || response.StatusCode == HttpStatusCode.NotModified)
                        return null;
                    response.EnsureSuccessStatusCode();
                    return new MaxMindUpdateFile(await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false));
                }
            }
        }
    }

    internal class MaxMindUpdateFile
    {
        public MaxMindUpdateFile(byte[] bytes)
        {
            Bytes = bytes;
        }

        public byte[] Bytes { get; private set; }
    }
}
