using System.Diagnostics.CodeAnalysis;

using MessagePack;
using Obvilin.RelayCommunicationCommon;

namespace Obvilin.Backend.Client
{
    /// <summary>
    /// Only reports whether the rename took effect.
    /// </summary>
    [MessagePackObject]
    public class DirectoryTagRenameResponseModel : IMessagePackModelObject
    {
        public DirectoryTagRenameResponseModel(
            bool success)
        {
            Success = success;
        }

        [Key(0)]
        public bool Success { get; }
    }
}
