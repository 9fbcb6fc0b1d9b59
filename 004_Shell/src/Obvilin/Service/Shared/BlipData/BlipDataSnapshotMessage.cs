/*
 * Snapshot message holding a root group model and a vocabulary list, packed by MessagePack with
 * integer keys.
 */
using System.Collections.Generic;
using MessagePack;

namespace Obvilin.Service.Shared.BlipData;

[MessagePackObject(keyAsPropertyName: false)]
public class BlipDataSnapshotMessage : BlipDataMessage
{
    public BlipDataSnapshotMessage(
        BlipDataGroupModel root, IReadOnlyList<string> vocabulary)
    {
        Root = root;
        Vocabulary = vocabulary;
    }

    /// <summary>
    /// Integer keys fix each member's packed position; renumbering breaks reading data packed
    /// earlier.
    /// </summary>
    [Key(0)]
    public BlipDataGroupModel Root { get; }

    [Key(1)]
    public IReadOnlyList<string> Vocabulary { get; }
}
