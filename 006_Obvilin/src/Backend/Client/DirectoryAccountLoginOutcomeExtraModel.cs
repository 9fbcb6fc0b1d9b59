using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

using MessagePack;
using Obvilin.RelayCommunicationCommon;

namespace Obvilin.Backend.Client
{
    /// <summary>
    /// The list may be null or empty. It has no IMessagePackModelObject marker, unlike most of the
    /// models here.
    /// </summary>
    [MessagePackObject]
    public class DirectoryAccountLoginOutcomeExtraModel
    {
        public DirectoryAccountLoginOutcomeExtraModel(
            IReadOnlyList<string> accountNeutralIdentifiers)
        {
            AccountNeutralIdentifiers = accountNeutralIdentifiers;
        }

        [Key(0)]
        public IReadOnlyList<string> AccountNeutralIdentifiers { get; }
    }
}
