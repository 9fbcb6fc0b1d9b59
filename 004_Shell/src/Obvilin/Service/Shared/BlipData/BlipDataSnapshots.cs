namespace Obvilin.Service.Shared.BlipData;

/// <summary>
/// Record holding two snapshot messages, named Full and DuringSetup.
/// </summary>
public record BlipDataSnapshots(
        BlipDataSnapshotMessage Full, BlipDataSnapshotMessage DuringSetup);
