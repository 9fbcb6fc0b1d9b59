using System.Diagnostics.CodeAnalysis;

using MessagePack;
using Obvilin.RelayCommunicationCommon;

namespace Obvilin.Backend.Client
{
    /// <summary>
    /// Enabling two-factor requires the password and a code generated from the new secret, which
    /// proves the secret was set up correctly before it takes effect.
    /// </summary>
    [MessagePackObject]
    public class DirectoryAccountEnable2FARequestModel : IMessagePackModelObject
    {
        public DirectoryAccountEnable2FARequestModel(
            AuthenticationTicket authenticationTicket,
            string password,
            string twoFactorSecretKey,
            string twoFactorAuthenticationCode)
        {
            AuthenticationTicket = authenticationTicket;
            Password = password;
            TwoFactorSecretKey = twoFactorSecretKey;
            TwoFactorAuthenticationCode = twoFactorAuthenticationCode;
        }

        [Key(0)]
        public AuthenticationTicket AuthenticationTicket { get; }

        [Key(1)]
        public string Password { get; }

        [Key(2)]
        public string TwoFactorSecretKey { get; }

        [Key(3)]
        public string TwoFactorAuthenticationCode { get; }
    }
}
