using System;
using System.Diagnostics.CodeAnalysis;

using MessagePack;
using Obvilin.RelayCommunicationCommon;

namespace Obvilin.Backend.Client
{
    /// <summary>
    /// The new name is sent as given, with no trimming or length check.
    /// </summary>
    [MessagePackObject]
    public class DirectoryTagRenameRequestModel : IMessagePackModelObject
    {
        public DirectoryTagRenameRequestModel(
            AuthenticationTicket authenticationTicket,
            Guid tagID,
            string newName)
        {
            AuthenticationTicket = authenticationTicket;
            TagID = tagID;
            NewName = newName;
        }

        [Key(0)]
        public AuthenticationTicket AuthenticationTicket { get; }

        [Key(1)]
        public Guid TagID { get; }

        [Key(2)]
        public string NewName { get; }
    }
}
