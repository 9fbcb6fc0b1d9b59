using System.Diagnostics.CodeAnalysis;

using MessagePack;
using Obvilin.RelayCommunicationCommon;

namespace Obvilin.Backend.Client
{
    /// <summary>
    /// Only an outcome is returned. The existing ticket remains the one the caller already holds.
    /// </summary>
    [MessagePackObject]
    public class DirectoryAccountReauthenticate2FAResponseModel : IMessagePackModelObject
    {
        public DirectoryAccountReauthenticate2FAResponseModel(
            DirectoryAccountReauthenticate2FAOutcome outcome)
        {
            Outcome = outcome;
        }

        [Key(0)]
        public DirectoryAccountReauthenticate2FAOutcome Outcome { get; }
    }
}
