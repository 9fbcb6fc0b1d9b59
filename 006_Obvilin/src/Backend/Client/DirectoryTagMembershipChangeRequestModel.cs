using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

using MessagePack;
using Obvilin.RelayCommunicationCommon;

namespace Obvilin.Backend.Client
{
    /// <summary>
    /// A single request both adds and removes tag membership. Add selects the direction for all
    /// node IDs in the list.
    /// </summary>
    [MessagePackObject]
    public class DirectoryTagMembershipChangeRequestModel : IMessagePackModelObject
    {
        public DirectoryTagMembershipChangeRequestModel(
            AuthenticationTicket authenticationTicket,
            bool add,
            Guid tagID,
            IReadOnlyList<Guid> nodeIDs)
        {
            AuthenticationTicket = authenticationTicket;
            Add = add;
            TagID = tagID;
            NodeIDs = nodeIDs;
        }

        [Key(0)]
        public AuthenticationTicket AuthenticationTicket { get; }

        [Key(1)]
        public bool Add { get; }

        [Key(2)]
        public Guid TagID { get; }

        [Key(3)]
        public IReadOnlyList<Guid> NodeIDs { get; }
    }
}
