using System.Diagnostics.CodeAnalysis;

using MessagePack;
using Obvilin.RelayCommunicationCommon;

namespace Obvilin.Backend.Client
{
    /// <summary>
    /// RenewedAuthenticationTicket is expected only for a successful Outcome. Check Outcome before
    /// using the ticket.
    /// </summary>
    [MessagePackObject]
    public class DirectoryAccountRenewAuthenticationTicketResponseModel : IMessagePackModelObject
    {
        public DirectoryAccountRenewAuthenticationTicketResponseModel(
            DirectoryAccountRenewAuthenticationTicketOutcome outcome,
            AuthenticationTicket renewedAuthenticationTicket)
        {
            Outcome = outcome;
            RenewedAuthenticationTicket = renewedAuthenticationTicket;
        }

        [Key(0)]
        public DirectoryAccountRenewAuthenticationTicketOutcome Outcome { get; }

        [Key(1)]
        public AuthenticationTicket RenewedAuthenticationTicket { get; }
    }
}
