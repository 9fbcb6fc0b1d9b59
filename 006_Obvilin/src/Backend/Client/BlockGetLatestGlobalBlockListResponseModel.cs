/*
 * Reply to the latest-global-block-list request: a success flag and the list of entries, written
 * as a two-element MessagePack array in key order.
 */
using MessagePack;
using Obvilin.RelayCommunicationCommon;
using System.Collections.Generic;
using System.Reactive;

namespace Obvilin.Backend.Client
{
    [MessagePackObject(keyAsPropertyName: false)]
    public class BlockGetLatestGlobalBlockListResponseModel : IMessagePackModelObject
    {
        public BlockGetLatestGlobalBlockListResponseModel(bool success, IReadOnlyList<BlockLatestGlobalBlockListEntryModel> entries)
        {
            this.Success = success;
            this.Entries = entries;
        }

        [Key(0)]
        public bool Success { get; }


        /// <summary>
        /// The list is stored exactly as the constructor receives it, including null, whatever
        /// Success says.
        /// </summary>
        [Key(1)]
        public IReadOnlyList<BlockLatestGlobalBlockListEntryModel> Entries { get; }
    }
}
