/*
 * Reply to a block report: a success flag plus a map from IP address to country code, written as a
 * two-element MessagePack array.
 */
using MessagePack;
using Obvilin.RelayCommunicationCommon;
using System.Collections.Generic;
using System.Reactive;

namespace Obvilin.Backend.Client
{
    [MessagePackObject(keyAsPropertyName: false)]
    public class BlockReportBlocksResponseModel : IMessagePackModelObject
    {
        public BlockReportBlocksResponseModel(bool success, IReadOnlyDictionary<string, string> countryCodesForIPAddresses)
        {
            this.Success = success;
            this.CountryCodesForIPAddresses = countryCodesForIPAddresses;
        }

        [Key(0)]
        public bool Success { get; }


        /// <summary>
        /// As a dictionary it holds at most one country code per IP address string.
        /// </summary>
        [Key(1)]
        public IReadOnlyDictionary<string, string> CountryCodesForIPAddresses { get; }
    }
}
