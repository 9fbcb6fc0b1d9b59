using System.Diagnostics.CodeAnalysis;

using MessagePack;
using Obvilin.RelayCommunicationCommon;

namespace Obvilin.Backend.Client
{
    /// <summary>
    /// A single flag with no detail about which nodes failed.
    /// </summary>
    [MessagePackObject]
    public class DirectoryTagMembershipChangeResponseModel : IMessagePackModelObject
    {
        public DirectoryTagMembershipChangeResponseModel(
            bool success)
        {
            Success = success;
        }

        [Key(0)]
        public bool Success { get; }
    }
}
