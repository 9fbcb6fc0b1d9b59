using System.Diagnostics.CodeAnalysis;

using MessagePack;
using Obvilin.RelayCommunicationCommon;

namespace Obvilin.Backend.Client
{
    /// <summary>
    /// Result of a logout request, expressed only as an outcome value.
    /// </summary>
    [MessagePackObject]
    public class DirectoryAccountConsoleLogoutResponseModel : IMessagePackModelObject
    {
        public DirectoryAccountConsoleLogoutResponseModel(
            DirectoryAccountConsoleLogoutOutcome outcome)
        {
            Outcome = outcome;
        }

        [Key(0)]
        public DirectoryAccountConsoleLogoutOutcome Outcome { get; }
    }
}
