using System;
using System.Collections.Generic;
using MessagePack;
using Obvilin.RelayCommunicationCommon;

namespace Obvilin.Backend.Client
{
    [MessagePackObject(keyAsPropertyName: false)]
    public class DirectoryAccountValidateEmailRequestModel : IMessagePackModelObject
    {
        public DirectoryAccountValidateEmailRequestModel(string email, string validationCode)
        {
            Email = email;
            ValidationCode = validationCode;
        }

        [Key(0)]
        public string Email { get; }

        [Key(1)]
        public string ValidationCode { get; }
    }
}
