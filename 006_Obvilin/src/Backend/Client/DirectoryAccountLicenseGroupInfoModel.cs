using System;
using System.Collections.Generic;
using MessagePack;
using Obvilin.RelayCommunicationCommon;

namespace Obvilin.Backend.Client
{
    [MessagePackObject(keyAsPropertyName: false)]
    public class DirectoryAccountLicenseGroupInfoModel : IMessagePackModelObject
    {
        public DirectoryAccountLicenseGroupInfoModel(Guid licenseGroupID, string name, DirectoryLicenseGroupMode licenseGroupMode, bool deactivated, Guid? licenseSourceLicenseGroupID, IReadOnlyList<DirectoryAccountUserPermissionInfoModel> licenseGroupUserPermissions)
        {
            LicenseGroupID = licenseGroupID;
            Name = name;
            LicenseGroupMode = licenseGroupMode;
            Deactivated = deactivated;
            LicenseSourceLicenseGroupID = licenseSourceLicenseGroupID;
            LicenseGroupUserPermissions = licenseGroupUserPermissions;
        }

        [Key(0)]
        public Guid LicenseGroupID { get; }

        [Key(1)]
        public string Name { get; }

        [Key(2)]
        public DirectoryLicenseGroupMode LicenseGroupMode { get; }

        [Key(3)]
        public bool Deactivated { get; }

        [Key(4)]
        public Guid? LicenseSourceLicenseGroupID { get; }

        [Key(5)]
        public IReadOnlyList<DirectoryAccountUserPermissionInfoModel> LicenseGroupUserPermissions { get; }
    }
}
