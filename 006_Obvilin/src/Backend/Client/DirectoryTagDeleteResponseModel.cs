using System.Diagnostics.CodeAnalysis;

using MessagePack;
using Obvilin.RelayCommunicationCommon;

namespace Obvilin.Backend.Client
{
    /// <summary>
    /// Only reports whether the deletion took effect.
    /// </summary>
    [MessagePackObject]
    public class DirectoryTagDeleteResponseModel : IMessagePackModelObject
    {
        public DirectoryTagDeleteResponseModel(
            bool success)
        {
            Success = success;
        }

        [Key(0)]
        public bool Success { get; }
    }
}
