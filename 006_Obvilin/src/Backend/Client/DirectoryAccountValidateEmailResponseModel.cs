using System;
using System.Collections.Generic;
using MessagePack;
using Obvilin.RelayCommunicationCommon;

namespace Obvilin.Backend.Client
{
    [MessagePackObject(keyAsPropertyName: false)]
    public class DirectoryAccountValidateEmailResponseModel : IMessagePackModelObject
    {
        public DirectoryAccountValidateEmailResponseModel(DirectoryAccountValidateEmailOutcome outcome)
        {
            Outcome = outcome;
        }

        [Key(0)]
        public DirectoryAccountValidateEmailOutcome Outcome { get; }
    }
}
