using System.Diagnostics.CodeAnalysis;

using MessagePack;
using Obvilin.RelayCommunicationCommon;

namespace Obvilin.Backend.Client
{
    /// <summary>
    /// The returned ticket replaces the caller's old one after the change.
    /// </summary>
    [MessagePackObject]
    public class DirectoryAccountEnable2FAResponseModel : IMessagePackModelObject
    {
        public DirectoryAccountEnable2FAResponseModel(
            DirectoryAccountEnable2FAOutcome outcome,
            AuthenticationTicket authenticationTicket)
        {
            Outcome = outcome;
            AuthenticationTicket = authenticationTicket;
        }

        [Key(0)]
        public DirectoryAccountEnable2FAOutcome Outcome { get; }

        [Key(1)]
        public AuthenticationTicket AuthenticationTicket { get; }
    }
}
