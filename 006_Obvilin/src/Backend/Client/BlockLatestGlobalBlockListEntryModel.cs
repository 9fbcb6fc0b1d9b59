/*
 * One row of the global block list returned in BlockGetLatestGlobalBlockListResponseModel.Entries.
 * A row holds an entry ID, an IP address with DNS name and country code, three counts, a score and
 * a timestamp. The constructor assigns every argument unchanged, and MessagePack writes the nine
 * values as an array in key order 0 to 8.
 */
using MessagePack;
using Obvilin.RelayCommunicationCommon;
using System;

namespace Obvilin.Backend.Client
{
    [MessagePackObject(keyAsPropertyName: false)]
    public class BlockLatestGlobalBlockListEntryModel : IMessagePackModelObject
    {
        /// <summary>
        /// MessagePack can rebuild this get-only type through this constructor because its
        /// parameter names match the properties.
        /// </summary>
        public BlockLatestGlobalBlockListEntryModel(Guid entryID, string ipAddress, int numberOfCustomers, int numberOfServers, int numberOfBlocks, int score, string dns, string countryCode, DateTime timestamp)
        {
            this.EntryID = entryID;
            this.IPAddress = ipAddress;
            this.NumberOfCustomers = numberOfCustomers;
            this.NumberOfServers = numberOfServers;
            this.NumberOfBlocks = numberOfBlocks;
            this.Score = score;
            this.DNS = dns;
            this.CountryCode = countryCode;
            this.Timestamp = timestamp;
        }

        [Key(0)]
        public Guid EntryID { get; }


        [Key(1)]
        public string IPAddress { get; }


        [Key(2)]
        public int NumberOfCustomers { get; }


        [Key(3)]
        public int NumberOfServers { get; }


        [Key(4)]
        public int NumberOfBlocks { get; }


        /// <summary>
        /// A plain int; no range is enforced here.
        /// </summary>
        [Key(5)]
        public int Score { get; }


        [Key(6)]
        public string DNS { get; }


        [Key(7)]
        public string CountryCode { get; }


        [Key(8)]
        public DateTime Timestamp { get; }
    }
}
