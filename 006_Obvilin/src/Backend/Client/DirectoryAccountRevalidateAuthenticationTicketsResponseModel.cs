using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

using MessagePack;
using Obvilin.RelayCommunicationCommon;

namespace Obvilin.Backend.Client
{
    /// <summary>
    /// Carries back a list of ticket IDs. Which IDs appear depends on the server, not on this
    /// model.
    /// </summary>
    [MessagePackObject]
    public class DirectoryAccountRevalidateAuthenticationTicketsResponseModel : IMessagePackModelObject
    {
        public DirectoryAccountRevalidateAuthenticationTicketsResponseModel(
            IReadOnlyList<Guid> ticketIDs)
        {
            TicketIDs = ticketIDs;
        }

        [Key(0)]
        public IReadOnlyList<Guid> TicketIDs { get; }
    }
}
