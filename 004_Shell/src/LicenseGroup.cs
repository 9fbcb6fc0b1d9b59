#nullable enable
using System;
using System.Collections.Generic;
using MessagePack;

/// <summary>
/// The Key indices fix the serialised layout, so renumbering or reusing them breaks reading data
/// written earlier.
/// </summary>
[MessagePackObject(false)]
public sealed class LicenseGroup
{
  public LicenseGroup (Guid licenseGroupID, string name, IReadOnlyList<Obvilin.Backend.Client.DirectoryAccountUserPermissionInfoModel> licenses, LicenseScope policy, bool isActive, Guid? parentGroupId, string? comment)
  {
    LicenseGroupID = licenseGroupID;
    Name = name;
    Licenses = licenses;
    Policy = policy;
    IsActive = isActive;
    ParentGroupId = parentGroupId;
    Comment = comment;
  }

  [Key(0)]
  public Guid LicenseGroupID { get; }

  [Key(1)]
  public string Name { get; }

  [Key(2)]
  public IReadOnlyList<Obvilin.Backend.Client.DirectoryAccountUserPermissionInfoModel> Licenses { get; }

  [Key(3)]
  public LicenseScope Policy { get; }

  [Key(4)]
  public bool IsActive { get; }

  [Key(5)]
  public Guid? ParentGroupId { get; }

  [Key(6)]
  public string? Comment { get; }
}
