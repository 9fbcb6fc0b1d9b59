using System;

using MessagePack;

/// <summary>
/// A message carrying an owner identifier, a target identifier and a raw payload.
/// </summary>
[MessagePackObject(false)]
public sealed class IdentifiedPayload : MessageBase
{
    /// <summary>
    /// Key(0..2) fix the array position of each member on the wire, so renumbering or reusing a key
    /// breaks reading previously serialized messages.
    /// </summary>
    private readonly Guid ownerId;
    private readonly Guid targetId;
    private readonly byte[] payload;

    /// <summary>
    /// Initializes a new instance of <see cref="IdentifiedPayload" />.
    /// </summary>
    /// <param name="ownerId">The owner identifier.</param>
    /// <param name="targetId">The target identifier.</param>
    /// <param name="payload">The raw payload.</param>
    public IdentifiedPayload(Guid ownerId, Guid targetId, byte[] payload)
    {
        this.ownerId = ownerId;
        this.targetId = targetId;
        // The array is stored by reference without a null check, so a null payload is accepted and
        // later changes by the caller show through Payload.
        this.payload = payload;
    }

    /// <summary>
    /// The owner identifier.
    /// </summary>
    [Key(0)]
    public Guid OwnerId => ownerId;

    /// <summary>
    /// The target identifier.
    /// </summary>
    [Key(1)]
    public Guid TargetId => targetId;

    /// <summary>
    /// The raw payload.
    /// </summary>
    [Key(2)]
    public byte[] Payload => payload;
}
