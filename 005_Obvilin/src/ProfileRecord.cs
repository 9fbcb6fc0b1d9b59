using System;
using MessagePack;
using AccessLevel = Obvilin.RelayCommunicationCommon.AuthenticationTicketUserPermission;

/// <summary>
/// Keys 0 to 4 define the serialized layout; add new fields with new keys only, so older data still
/// reads.
/// </summary>
[MessagePackObject(false)]
public sealed class ProfileRecord
{
   private readonly Guid _profileId;
   private readonly string _displayName;
   private readonly AccessLevel _access;
   private readonly bool _enabled;
   private readonly Guid? _parentId;

   public ProfileRecord(Guid a, string b, AccessLevel c, bool d, Guid? e)
   {
      _profileId = a;
      _displayName = b;
      _access = c;
      _enabled = d;
      _parentId = e;
   }
   [Key(0)] public Guid ProfileId => _profileId;
   [Key(1)] public string DisplayName => _displayName;
   [Key(2)] public AccessLevel Access => _access;
   [Key(3)] public bool Enabled => _enabled;
   [Key(4)] public Guid? ParentId => _parentId;
}
