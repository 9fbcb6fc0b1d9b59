using System.Collections.Generic;
using MessagePack;

// ReSharper disable once CheckNamespace
namespace Obvilin.Service.Shared.BlipData;

/// <summary>
///     Represents a serialized BlipData state snapshot.
/// </summary>
[MessagePackObject]
public class BlipDataSnapshotMessage : BlipDataMessage
{

    /// <summary>
    ///     Instantiates the <see cref="BlipDataSnapshotMessage"/> class.
    /// </summary>
    /// <param name="root">
    ///     The encoded state snapshot.
    /// </param>
    /// <param name="vocabulary">
    ///     The list of vocabulary terms.
    /// </param>
    public BlipDataSnapshotMessage(
        BlipDataGroupModel root,
        IReadOnlyList<string> vocabulary) {

        // Root keys are presumably encoded against Vocabulary, so the two travel together.
        Root = root;
        Vocabulary = vocabulary;
    }

    /// <summary>
    ///     Gets the encoded state snapshot.
    /// </summary>
    [Key(0)]
    public BlipDataGroupModel Root { get; }

    /// <summary>
    ///     Gets the list of vocabulary terms.
    /// </summary>
    [Key(1)]
    public IReadOnlyList<string> Vocabulary { get; }

}
