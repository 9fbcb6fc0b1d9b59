/*
 * MessagePack wrapper holding, at key 0, a map from string names to raw byte payloads that it does
 * not interpret.
 */
using System.Collections.Generic;
using MessagePack;

namespace Obvilin.Service.Shared
{
    [MessagePackObject]
    public class CombinedUpgradeStatusEnvelope
    {
        public CombinedUpgradeStatusEnvelope(Dictionary<string, byte[]> data)
        {
            this.Data = data;
        }
        
        [Key(0)]
        public Dictionary<string, byte[]> Data { get; }
    }
}
