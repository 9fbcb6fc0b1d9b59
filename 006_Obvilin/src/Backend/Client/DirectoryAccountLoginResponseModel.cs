using System.Diagnostics.CodeAnalysis;

using MessagePack;
using Obvilin.RelayCommunicationCommon;

namespace Obvilin.Backend.Client
{
    /// <summary>
    /// Only the part that matches Outcome is expected to be populated. The other may be null.
    /// </summary>
    [MessagePackObject]
    public class DirectoryAccountLoginResponseModel : IMessagePackModelObject
    {
        public DirectoryAccountLoginResponseModel(
            DirectoryAccountLoginOutcome outcome,
            DirectoryAccountLoginSuccessfulModel successfulModel,
            DirectoryAccountLoginOutcomeExtraModel outcomeExtraModel)
        {
            Outcome = outcome;
            SuccessfulModel = successfulModel;
            OutcomeExtraModel = outcomeExtraModel;
        }

        [Key(0)]
        public DirectoryAccountLoginOutcome Outcome { get; }

        [Key(1)]
        public DirectoryAccountLoginSuccessfulModel SuccessfulModel { get; }

        /// <summary>
        /// Lists candidate account identifiers, for example when a login matches several accounts
        /// and the caller must choose one.
        /// </summary>
        [Key(2)]
        public DirectoryAccountLoginOutcomeExtraModel OutcomeExtraModel { get; }
    }
}
