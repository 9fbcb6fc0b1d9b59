using System;
using System.Collections.Generic;
using MessagePack;
using Obvilin.RelayCommunicationCommon;

namespace Obvilin.Backend.Client
{
    [MessagePackObject(keyAsPropertyName: false)]
    public class DirectoryAccountCreateResponseModel : IMessagePackModelObject
    {
        public DirectoryAccountCreateResponseModel(DirectoryAccountCreateOutcome outcome, Guid? accountID)
        {
            Outcome = outcome;
            AccountID = accountID;
        }

        [Key(0)]
        public DirectoryAccountCreateOutcome Outcome { get; }

        [Key(1)]
        public Guid? AccountID { get; }
    }
}
