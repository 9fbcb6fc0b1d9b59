using System;
using System.Collections.Generic;
using MessagePack;
using Obvilin.RelayCommunicationCommon;

namespace Obvilin.Backend.Client
{
    [MessagePackObject(keyAsPropertyName: false)]
    public class DirectoryAccountCreateRequestModel : IMessagePackModelObject
    {
        public DirectoryAccountCreateRequestModel(string email, string password, string accountName)
        {
            Email = email;
            Password = password;
            AccountName = accountName;
        }

        [Key(0)]
        public string Email { get; }

        [Key(1)]
        public string Password { get; }

        [Key(2)]
        public string AccountName { get; }
    }
}
