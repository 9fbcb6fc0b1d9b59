using System.Diagnostics.CodeAnalysis;

using MessagePack;
using Obvilin.RelayCommunicationCommon;

namespace Obvilin.Backend.Client
{
    /// <summary>
    /// Sends the current ticket to obtain a renewed one. The original is not altered by this model.
    /// </summary>
    [MessagePackObject]
    public class DirectoryAccountRenewAuthenticationTicketRequestModel : IMessagePackModelObject
    {
        public DirectoryAccountRenewAuthenticationTicketRequestModel(
            AuthenticationTicket authenticationTicket)
        {
            AuthenticationTicket = authenticationTicket;
        }

        [Key(0)]
        public AuthenticationTicket AuthenticationTicket { get; }
    }
}
