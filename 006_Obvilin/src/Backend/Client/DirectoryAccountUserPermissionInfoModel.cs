using System;
using System.Collections.Generic;
using MessagePack;
using Obvilin.RelayCommunicationCommon;

namespace Obvilin.Backend.Client
{
    [MessagePackObject(keyAsPropertyName: false)]
    public class DirectoryAccountUserPermissionInfoModel : IMessagePackModelObject
    {
        public DirectoryAccountUserPermissionInfoModel(Guid accountUserInfoID, AccountInfoServiceUserPermission serviceUserPermission)
        {
            AccountUserInfoID = accountUserInfoID;
            ServiceUserPermission = serviceUserPermission;
        }

        [Key(0)]
        public Guid AccountUserInfoID { get; }

        [Key(1)]
        public AccountInfoServiceUserPermission ServiceUserPermission { get; }
    }
}
