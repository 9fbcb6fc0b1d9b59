using System;
using System.Diagnostics.CodeAnalysis;

using MessagePack;
using Obvilin.RelayCommunicationCommon;

namespace Obvilin.Backend.Client
{
#pragma warning disable CS1591

    /// <summary>
    /// The tag is created under the given account ID, so the ticket must be authorised for that
    /// account.
    /// </summary>
    [MessagePackObject]
    public class DirectoryTagCreateRequestModel : IMessagePackModelObject
    {
        public DirectoryTagCreateRequestModel(
            AuthenticationTicket authenticationTicket,
            Guid accountID,
            string newName)
        {
            AuthenticationTicket = authenticationTicket;
            AccountID = accountID;
            NewName = newName;
        }

        [Key(0)]
        public AuthenticationTicket AuthenticationTicket { get; }

        [Key(1)]
        public Guid AccountID { get; }

        [Key(2)]
        public string NewName { get; }
    }

#pragma warning restore CS1591
}
