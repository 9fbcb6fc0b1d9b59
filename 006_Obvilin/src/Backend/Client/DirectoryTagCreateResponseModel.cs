using System;
using System.Diagnostics.CodeAnalysis;

using MessagePack;
using Obvilin.RelayCommunicationCommon;

namespace Obvilin.Backend.Client
{
    /// <summary>
    /// NewTagID is null when creation did not happen.
    /// </summary>
    [MessagePackObject]
    public class DirectoryTagCreateResponseModel : IMessagePackModelObject
    {
        public DirectoryTagCreateResponseModel(
            Guid? newTagID)
        {
            NewTagID = newTagID;
        }

        [Key(0)]
        public Guid? NewTagID { get; }
    }
}
