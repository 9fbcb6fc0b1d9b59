using System;
using System.Collections.Generic;
using MessagePack;
using AccessLevel = Obvilin.RelayCommunicationCommon.AuthenticationTicketUserPermission;

/// <summary>
/// Keys 0 to 6 define the serialized layout, including the nested session token list; keep the
/// numbering stable for stored and exchanged data.
/// </summary>
[MessagePackObject(false)]
public sealed class AccountSnapshot
{
   private readonly Guid _userId;
   private readonly string _name;
   /// <summary>
   /// The list reference is stored as given; callers keep any mutable backing list.
   /// </summary>
   private readonly IReadOnlyList<SessionToken> _entries;
   private readonly AccessLevel _access;
   private readonly bool _enabled;
   private readonly Guid? _parentId;
   private readonly string _note;

   public AccountSnapshot(Guid a, string b, IReadOnlyList<SessionToken> c, AccessLevel d, bool e, Guid? f, string g)
   {
      _userId = a;
      _name = b;
      _entries = c;
      _access = d;
      _enabled = e;
      _parentId = f;
      _note = g;
   }
   [Key(0)] public Guid UserId => _userId;
   [Key(1)] public string Name => _name;
   [Key(2)] public IReadOnlyList<SessionToken> Entries => _entries;
   [Key(3)] public AccessLevel Access => _access;
   [Key(4)] public bool Enabled => _enabled;
   [Key(5)] public Guid? ParentId => _parentId;
   [Key(6)] public string Note => _note;
}
