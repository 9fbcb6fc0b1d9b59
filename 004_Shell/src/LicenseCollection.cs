/*
 * Wraps a snapshot of license entries so that MessagePack serializes it read-only as the single
 * field at integer key 0.
 */
using MessagePack;
using System.Runtime.CompilerServices;

[MessagePackObject(keyAsPropertyName: false)]
public sealed class LicenseCollection
{
    private readonly ChangeSnapshot<LicenseEntry> _licenses;

    public LicenseCollection(ChangeSnapshot<LicenseEntry> licenses)
    {
        _licenses = licenses;
    }

    [Key(0)]
    public ChangeSnapshot<LicenseEntry> Licenses
    {
        get { return _licenses; }
    }
}
