using System.Diagnostics.CodeAnalysis;

using MessagePack;
using Obvilin.RelayCommunicationCommon;

namespace Obvilin.Backend.Client
{
    /// <summary>
    /// Disabling requires both the password and a current code.
    /// </summary>
    [MessagePackObject]
    public class DirectoryAccountDisable2FARequestModel : IMessagePackModelObject
    {
        public DirectoryAccountDisable2FARequestModel(
            AuthenticationTicket authenticationTicket,
            string password,
            string twoFactorAuthenticationCode)
        {
            AuthenticationTicket = authenticationTicket;
            Password = password;
            TwoFactorAuthenticationCode = twoFactorAuthenticationCode;
        }

        [Key(0)]
        public AuthenticationTicket AuthenticationTicket { get; }

        [Key(1)]
        public string Password { get; }

        [Key(2)]
        public string TwoFactorAuthenticationCode { get; }
    }
}
