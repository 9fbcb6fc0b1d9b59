using System.Collections.Generic;
using Obvilin.Common;

namespace Obvilin.Console.Windows.Controls
{
    /// <summary>
    /// One of the service's continuous blocks, as the live blocks list shows it: its range, and the
    /// reasons (conditions) it stands on.
    /// </summary>
    public sealed class LiveBlock
    {
        private readonly IpBlockStatus status;

        public LiveBlock(IpBlockStatus status)
        {
            this.status = status;
        }

        public IPRange IPRange => status.IPRange;

        public IpBlockStatus Status => status;

        internal IReadOnlyList<IpBlockStatus.BlockConditionBase> GetReasonParts() => status.GetConditionEntries();
    }
}
