using System;
using MessagePack;

/// <summary>
/// The Key indexes define the MessagePack wire layout; keep them stable and append new fields with
/// new keys.
/// </summary>
[MessagePackObject]
public sealed class UpgradeRecord : MessageBase
{
    public UpgradeRecord(Guid targetId, Guid sourceId, byte[] payload, Guid? claimId)
    {
        TargetId = targetId;
        SourceId = sourceId;
        Payload = payload;
        ClaimId = claimId;
    }

    /// <summary>
    /// Keys 0 to 2 match UpgradeRecordWithNote, so only key 3 tells the two apart.
    /// </summary>
    [Key(0)]
    public Guid TargetId { get; }

    [Key(1)]
    public Guid SourceId { get; }

    [Key(2)]
    public byte[] Payload { get; }

    /// <summary>
    /// Null when the record has no claim.
    /// </summary>
    [Key(3)]
    public Guid? ClaimId { get; }
}

[MessagePackObject]
public sealed class UpgradeRecordWithNote : MessageBase
{
    public UpgradeRecordWithNote(Guid targetId, Guid sourceId, byte[] payload, string? note)
    {
        TargetId = targetId;
        SourceId = sourceId;
        Payload = payload;
        Note = note;
    }

    [Key(0)]
    public Guid TargetId { get; }

    [Key(1)]
    public Guid SourceId { get; }

    [Key(2)]
    public byte[] Payload { get; }

    /// <summary>
    /// Key 3 carries a string here but a Guid? in UpgradeRecord.
    /// </summary>
    [Key(3)]
    public string? Note { get; }
}

[MessagePackObject]
public sealed class StatusBucketRequest : MessageBase2
{
    public StatusBucketRequest(AccountId bucket, Guid claimId)
    {
        Bucket = bucket;
        ClaimId = claimId;
    }

    [Key(0)]
    public AccountId Bucket { get; }

    [Key(1)]
    public Guid ClaimId { get; }
}

[MessagePackObject]
public sealed class NullableIdMessage : MessageBase2
{
    public NullableIdMessage(Guid? id)
    {
        Id = id;
    }

    /// <summary>
    /// A null Id is serialized as nil and read back as null.
    /// </summary>
    [Key(0)]
    public Guid? Id { get; }
}

[MessagePackObject]
public sealed class UpgradeTargetInfo : MessageBase2
{
    public UpgradeTargetInfo(string version, Guid targetId, string installerPath)
    {
        Version = version;
        TargetId = targetId;
        InstallerPath = installerPath;
    }

    [Key(0)]
    public string Version { get; }

    [Key(1)]
    public Guid TargetId { get; }

    [Key(2)]
    public string InstallerPath { get; }
}
