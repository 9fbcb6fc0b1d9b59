/*
 * Immutable MessagePack record of one session, holding its identity, owner, a role value, its
 * configuration and its tokens. The Key numbers 0 to 5 fix each field's position in the serialized
 * array, so renumbering them breaks data written earlier. Only the constructor sets the fields, so
 * a changed session needs a new instance.
 */
using System;
using System.Collections.Generic;

using MessagePack;

[MessagePackObject]
public sealed class SessionRecord
{
    [Key(0)]
    public Guid SessionId { get => sessionId; }
    [Key(1)]
    public string Name { get => name; }
    [Key(2)]
    public Guid OwnerId { get => ownerId; }
    [Key(3)]
    public ClientRole State { get => state; }
    [Key(4)]
    public SessionConfig Config { get => config; }
    [Key(5)]
    public IReadOnlyList<SessionToken> Items { get => items; }

    private readonly Guid sessionId;

    private readonly string name;

    private readonly Guid ownerId;

    private readonly ClientRole state;

    private readonly SessionConfig config;

    private readonly IReadOnlyList<SessionToken> items;

    /// <summary>
    /// Stores the given references as they are; the items list is not copied, so changes the caller
    /// makes to the underlying list show through.
    /// </summary>
    public SessionRecord(Guid sessionId,
        string name,
        Guid ownerId,
        ClientRole state,
        SessionConfig config,
        IReadOnlyList<SessionToken> items)
    {
        this.sessionId = sessionId;
        this.name = name;
        this.ownerId = ownerId;
        this.state = state;
        this.config = config;
        this.items = items;
    }
}
