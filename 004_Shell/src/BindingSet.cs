/*
 * Pairs an ObservationRegistry with a PeerFilterManager. The registry is held in a private field
 * that can be swapped through SetKey, while the manager is set once at construction. Deconstruct
 * and PrintMembers read the registry through GetKey, so both show the current value.
 */
#nullable enable

using System.Text;

public sealed record BindingSet
{
    private ObservationRegistry _key;

    public BindingSet(ObservationRegistry key, PeerFilterManager ipInfoContext)
    {
        _key = key;
        IPInfoContext = ipInfoContext;
    }

    /// <summary>
    ///     Gets or sets the peer filter manager of this set.
    /// </summary>
    public PeerFilterManager IPInfoContext { get; init; }

    public ObservationRegistry GetKey() => _key;

    /// <summary>
    /// Record equality compares every instance field, including this private one, so replacing the
    /// key changes what Equals and GetHashCode return.
    /// </summary>
    public void SetKey(ObservationRegistry key) => _key = key;

    public void Deconstruct(out ObservationRegistry key, out PeerFilterManager ipInfoContext)
    {
        key = GetKey();
        ipInfoContext = IPInfoContext;
    }

    /// <summary>
    /// The record's ToString calls this. Returning true tells it that members were written.
    /// </summary>
    private bool PrintMembers(StringBuilder builder)
    {
        builder.Append(StringTable.Lookup(-274431545));
        builder.Append(GetKey());
        builder.Append(StringTable.Lookup(-274431520));
        builder.Append(IPInfoContext);
        return true;
    }
}
