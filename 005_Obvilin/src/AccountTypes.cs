using System;
using MessagePack;

/// <summary>
/// A reference to an account entity whose device model the account service reads.
/// </summary>
internal interface IEntityReference<TDevice>
{
}

/// <summary>
/// The level of service an account's plan gives.
/// </summary>
public enum PriorityLevel
{
    Standard = 0,
}

/// <summary>
/// An account (user) as the backend names it.
/// </summary>
[MessagePackObject]
public sealed class AccountId : MessageBase2
{
    public AccountId(Guid id)
    {
        Id = id;
    }

    [Key(0)]
    public Guid Id { get; }
}

/// <summary>
/// The owner the backend recorded for an account item.
/// </summary>
[MessagePackObject]
public sealed class AccountOwnerRef : MessageBase2
{
    public AccountOwnerRef(Guid? ownerId)
    {
        OwnerId = ownerId;
    }

    [Key(0)]
    public Guid? OwnerId { get; }
}

/// <summary>
/// A node's certificate as the directory issued it (DER bytes).
/// </summary>
[MessagePackObject]
public sealed class NodeCertificate : MessageBase2
{
    public NodeCertificate(byte[] certificate)
    {
        Certificate = certificate;
    }

    [Key(0)]
    public byte[] Certificate { get; }
}

/// <summary>
/// Holds the resolver that names addresses from the Geo-IP override list, once the IP lists have
/// started.
/// </summary>
internal sealed class SessionHolder
{
    private INameResolver session;

    public void SetSession(INameResolver session)
    {
        this.session = session;
    }

    public INameResolver GetSession() => session;
}

/// <summary>
/// Whether the block pipeline logs its diagnostics, and whether it logs every range.
/// </summary>
internal sealed class DiagnosticsSink
{
    private readonly bool loggingEnabled;
    private readonly bool verbose;

    public DiagnosticsSink(bool loggingEnabled, bool verbose)
    {
        this.loggingEnabled = loggingEnabled;
        this.verbose = verbose;
    }

    public bool IsLoggingEnabled() => loggingEnabled;

    public bool IsVerbose() => verbose;
}

/// <summary>
/// A tag of the account that items (services) can carry.
/// </summary>
[MessagePackObject]
public sealed class TagRef : MessageBase2
{
    public TagRef(Guid tagId, string name)
    {
        TagId = tagId;
        Name = name;
    }

    [Key(0)]
    public Guid TagId { get; }

    [Key(1)]
    public string Name { get; }
}

/// <summary>
/// An item (service) of the account, by id.
/// </summary>
[MessagePackObject]
public sealed class ItemRef : MessageBase2
{
    public ItemRef(Guid id)
    {
        Id = id;
    }

    [Key(0)]
    public Guid Id { get; }
}
