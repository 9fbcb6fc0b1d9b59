using System;
using MessagePack;

/// <summary>
/// Message keys 0 to 5 are the wire order; renumbering or reusing a key breaks messages already
/// written or sent by other peers.
/// </summary>
[MessagePackObject(false)]
public sealed class ReplicationBatch : MessageBase
{
   private readonly Guid _batchId;
   private readonly byte[] _payload;
   private readonly int _count;
   private readonly SignedPayload<BytesMessage> _items;
   private readonly Guid _sourceId;
   private readonly AccountId _meta;

   public ReplicationBatch(Guid a, byte[] b, int c, SignedPayload<BytesMessage> d, Guid e, AccountId f)
   {
      _batchId = a;
      _payload = b;
      _count = c;
      _items = d;
      _sourceId = e;
      _meta = f;
   }
   [Key(0)] public Guid BatchId => _batchId;
   [Key(1)] public byte[] Payload => _payload;
   [Key(2)] public int Count => _count;
   [Key(3)] public SignedPayload<BytesMessage> Items => _items;
   [Key(4)] public Guid SourceId => _sourceId;
   [Key(5)] public AccountId Meta => _meta;
}
