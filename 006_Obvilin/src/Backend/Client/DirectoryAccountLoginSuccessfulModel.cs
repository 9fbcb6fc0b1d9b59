using System.Diagnostics.CodeAnalysis;

using MessagePack;
using Obvilin.RelayCommunicationCommon;

namespace Obvilin.Backend.Client
{
    /// <summary>
    /// Returned only for a successful login. It carries the new ticket and the account's display
    /// data.
    /// </summary>
    [MessagePackObject]
    public class DirectoryAccountLoginSuccessfulModel : IMessagePackModelObject
    {
        public DirectoryAccountLoginSuccessfulModel(
            AuthenticationTicket authenticationTicket,
            string accountNeutralIdentifier,
            string accountName)
        {
            AuthenticationTicket = authenticationTicket;
            AccountNeutralIdentifier = accountNeutralIdentifier;
            AccountName = accountName;
        }

        [Key(0)]
        public AuthenticationTicket AuthenticationTicket { get; }

        [Key(1)]
        public string AccountNeutralIdentifier { get; }

        [Key(2)]
        public string AccountName { get; }
    }
}
