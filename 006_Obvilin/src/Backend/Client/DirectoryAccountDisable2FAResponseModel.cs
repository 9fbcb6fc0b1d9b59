using System.Diagnostics.CodeAnalysis;

using MessagePack;
using Obvilin.RelayCommunicationCommon;

namespace Obvilin.Backend.Client
{
    /// <summary>
    /// The ticket returned here should replace the caller's old one, as with enabling.
    /// </summary>
    [MessagePackObject]
    public class DirectoryAccountDisable2FAResponseModel : IMessagePackModelObject
    {
        public DirectoryAccountDisable2FAResponseModel(
            DirectoryAccountDisable2FAOutcome outcome,
            AuthenticationTicket authenticationTicket)
        {
            Outcome = outcome;
            AuthenticationTicket = authenticationTicket;
        }

        [Key(0)]
        public DirectoryAccountDisable2FAOutcome Outcome { get; }

        [Key(1)]
        public AuthenticationTicket AuthenticationTicket { get; }
    }
}
