using System.Diagnostics.CodeAnalysis;

using MessagePack;
using Obvilin.RelayCommunicationCommon;

namespace Obvilin.Backend.Client
{
    /// <summary>
    /// Re-confirms a session with a two-factor code. The code is carried as a string so that
    /// leading zeros survive.
    /// </summary>
    [MessagePackObject]
    public class DirectoryAccountReauthenticate2FARequestModel : IMessagePackModelObject
    {
        public DirectoryAccountReauthenticate2FARequestModel(
            AuthenticationTicket authenticationTicket,
            string twoFactorAuthenticationCode)
        {
            AuthenticationTicket = authenticationTicket;
            TwoFactorAuthenticationCode = twoFactorAuthenticationCode;
        }

        [Key(0)]
        public AuthenticationTicket AuthenticationTicket { get; }

        [Key(1)]
        public string TwoFactorAuthenticationCode { get; }
    }
}
