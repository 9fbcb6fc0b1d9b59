using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

using MessagePack;
using Obvilin.RelayCommunicationCommon;

namespace Obvilin.Backend.Client
{
    /// <summary>
    /// Batch query of ticket IDs. An empty list is passed through unchanged.
    /// </summary>
    [MessagePackObject]
    public class DirectoryAccountRevalidateAuthenticationTicketsRequestModel : IMessagePackModelObject
    {
        public DirectoryAccountRevalidateAuthenticationTicketsRequestModel(
            IReadOnlyList<Guid> ticketIDs)
        {
            TicketIDs = ticketIDs;
        }

        [Key(0)]
        public IReadOnlyList<Guid> TicketIDs { get; }
    }
}
