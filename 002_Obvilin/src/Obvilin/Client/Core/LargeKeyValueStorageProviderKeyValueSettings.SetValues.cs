using System.Collections.Generic;
using System.Linq;

namespace Obvilin.Client.Core
{
    public partial class LargeKeyValueStorageProviderKeyValueSettings
    {
        /// <summary>
        /// Each key is stored as SetValue stores it; one partition-wide invalidation (null key) is
        /// published when any value changed, instead of one per key.
        /// </summary>
        public void SetValues(IReadOnlyDictionary<string, string> multipleValues)
        {
            bool anyChanged = false;
            foreach (var pair in multipleValues.ToArray())
            {
                if (!SetValueCached(pair.Key, pair.Value))
                    anyChanged = true;
            }
            if (!anyChanged) return;

            this.publisher.SendEvent(
                new LargeKeyValueStoragePartitionInvalidateServiceEvent(this.providerPartition, null),
                false);
        }
    }
}
