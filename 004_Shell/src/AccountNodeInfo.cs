/*
 * An immutable MessagePack message that carries an account, an optional secondary account, an
 * access level and a permission level. It also carries a list of entries, creation and update
 * times, and two identifiers. The constructor stores each argument in a readonly field without
 * checks. Each getter returns its field unchanged.
 */
using Obvilin.Service.Shared;
using System;
using System.Collections.Generic;

/// <summary>
/// Describes an account together with the node it belongs to
/// </summary>
[MessagePack.MessagePackObject(false)]
public sealed class AccountNodeInfo : EnvelopeBase
{
    private readonly AccountRef account;
    private readonly AccountRef? secondaryAccount;
    private readonly AccessLevel profile;
    private readonly IReadOnlyList<EntryInfo> entries;
    private readonly PermissionLevel schedule;
    private readonly DateTime createdAt;
    private readonly DateTime updatedAt;
    private readonly Guid referenceId;
    private readonly Guid nodeId;
    /// <summary>
    /// Arguments are stored as given, so the entries list is held by reference rather than copied.
    /// </summary>
    public AccountNodeInfo(AccountRef account, AccountRef? secondaryAccount, AccessLevel profile, IReadOnlyList<EntryInfo> entries, PermissionLevel schedule, DateTime createdAt, DateTime updatedAt, Guid referenceId, Guid nodeId)
    {
        this.account = account;
        this.secondaryAccount = secondaryAccount;
        this.profile = profile;
        this.entries = entries;
        this.schedule = schedule;
        this.createdAt = createdAt;
        this.updatedAt = updatedAt;
        this.referenceId = referenceId;
        this.nodeId = nodeId;
    }
    /// <summary>
    /// MessagePackObject(false) with integer keys 0 to 8 serializes these values as an array by
    /// position. Renumbering or reordering the keys breaks reading data written with the old keys.
    /// </summary>
    [MessagePack.Key(0)]
    public AccountRef Account { get => this.account; }
    [MessagePack.Key(1)]
    public AccountRef? SecondaryAccount { get => this.secondaryAccount; }
    [MessagePack.Key(2)]
    public AccessLevel Profile { get => this.profile; }
    [MessagePack.Key(3)]
    public IReadOnlyList<EntryInfo> Entries { get => this.entries; }
    [MessagePack.Key(4)]
    public PermissionLevel Schedule { get => this.schedule; }
    [MessagePack.Key(5)]
    public DateTime CreatedAt { get => this.createdAt; }
    [MessagePack.Key(6)]
    public DateTime UpdatedAt { get => this.updatedAt; }
    [MessagePack.Key(7)]
    public Guid ReferenceId { get => this.referenceId; }
    [MessagePack.Key(8)]
    public Guid NodeID { get => this.nodeId; }
}
