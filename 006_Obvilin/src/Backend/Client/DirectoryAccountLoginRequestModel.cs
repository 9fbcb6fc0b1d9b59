using System.Diagnostics.CodeAnalysis;

using Newtonsoft.Json;
using NodaTime;
using NodaTime.TimeZones;

using MessagePack;
using Obvilin.RelayCommunicationCommon;

namespace Obvilin.Backend.Client
{
    /// <summary>
    /// Credentials for a directory login. The password is held in plain text inside the signed
    /// payload.
    /// </summary>
    [MessagePackObject]
    public class DirectoryAccountLoginRequestModel : IMessagePackModelObject
    {
        /// <summary>
        /// Passing this in AccountIdentifier selects the product's own account instead of a
        /// directory account.
        /// </summary>
        public const string AccountIdentifierForObvilinAccount = "_obvilin_account";

        public DirectoryAccountLoginRequestModel(
            string email,
            string accountIdentifier,
            string password,
            string twoFactorAuthenticationCode)
        {
            Email = email;
            AccountIdentifier = accountIdentifier;
            Password = password;
            TwoFactorAuthenticationCode = twoFactorAuthenticationCode;
        }

        [Key(0)]
        public string Email { get; }

        [Key(1)]
        public string AccountIdentifier { get; }

        [Key(2)]
        public string Password { get; }

        /// <summary>
        /// May be null when no second factor has been supplied yet.
        /// </summary>
        [Key(3)]
        public string TwoFactorAuthenticationCode { get; }
    }
}
