using System;
using System.Diagnostics.CodeAnalysis;

using MessagePack;
using Obvilin.RelayCommunicationCommon;

namespace Obvilin.Backend.Client
{
    /// <summary>
    /// Identifies the tag to delete by ID alone.
    /// </summary>
    [MessagePackObject]
    public class DirectoryTagDeleteRequestModel : IMessagePackModelObject
    {
        public DirectoryTagDeleteRequestModel(
            AuthenticationTicket authenticationTicket,
            Guid tagID)
        {
            AuthenticationTicket = authenticationTicket;
            TagID = tagID;
        }

        [Key(0)]
        public AuthenticationTicket AuthenticationTicket { get; }

        [Key(1)]
        public Guid TagID { get; }
    }
}
