using System;
using System.Collections.Generic;
using MessagePack;
using Obvilin.RelayCommunicationCommon;

namespace Obvilin.Backend.Client
{
    [MessagePackObject(keyAsPropertyName: false)]
    public class DirectoryAccountTagInfoModel : IMessagePackModelObject
    {
        public DirectoryAccountTagInfoModel(Guid tagID, string name, IReadOnlyList<Guid> nodeIDs, IReadOnlyList<DirectoryAccountUserPermissionInfoModel> tagUserPermissions)
        {
            TagID = tagID;
            Name = name;
            NodeIDs = nodeIDs;
            TagUserPermissions = tagUserPermissions;
        }

        [Key(0)]
        public Guid TagID { get; }

        [Key(1)]
        public string Name { get; }

        [Key(2)]
        public IReadOnlyList<Guid> NodeIDs { get; }

        [Key(3)]
        public IReadOnlyList<DirectoryAccountUserPermissionInfoModel> TagUserPermissions { get; }
    }
}
