#nullable enable
using System;

namespace Shell
{
    /// <summary>
    /// Requests, on the message bus, to show something in another node's document.
    /// </summary>
    internal static class NodeNavigation
    {
        /// <summary>
        /// Show the message (for example a block's details) in the document of the node NodeId;
        /// each request has its own RequestId.
        /// </summary>
        internal sealed record NodeLink(Guid NodeId, Guid RequestId, ILabeledItem Message);
    }
}
