using System;
using MessagePack;

/// <summary>
/// Keys 0 to 3 fix the wire layout; CreatedAt travels as a serialized DateTime, so its kind matters
/// to readers.
/// </summary>
[MessagePackObject(false)]
public sealed class BlobRecord : MessageBase
{
   private readonly Guid _blobId;
   private readonly Guid _ownerId;
   private readonly byte[] _data;
   private readonly DateTime _createdAt;

   public BlobRecord(Guid a, Guid b, byte[] c, DateTime d)
   {
      _blobId = a;
      _ownerId = b;
      _data = c;
      _createdAt = d;
   }
   [Key(0)] public Guid BlobId => _blobId;
   [Key(1)] public Guid OwnerId => _ownerId;
   [Key(2)] public byte[] Data => _data;
   [Key(3)] public DateTime CreatedAt => _createdAt;
}
