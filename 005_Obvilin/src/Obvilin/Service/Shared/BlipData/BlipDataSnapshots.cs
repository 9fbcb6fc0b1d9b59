// ReSharper disable once CheckNamespace
namespace Obvilin.Service.Shared.BlipData;

/// <summary>
///     Represents a BlipData state snapshot with the complete contents of the service state and a shortened version during setup.
/// </summary>
/// <param name="Full">
///     A complete snapshot of the service state.
/// </param>
/// <param name="DuringSetup">
///     A shortened snapshot of the service state used during setup.
/// </param>
public record BlipDataSnapshots(
    BlipDataSnapshotMessage Full,
    BlipDataSnapshotMessage DuringSetup);
