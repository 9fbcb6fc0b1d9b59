/*
 * Bundles four collaborators (a root, an observation registry, a peer filter manager and a
 * detector name resolver) into one mutable object that compares by value. Equality and hashing
 * both start from a fixed type marker and then run each field through its default equality
 * comparer. ToString frames the PrintMembers output with looked-up text, and Clone and Deconstruct
 * copy out the same four field values.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text;
using Obvilin.BlipData.ObvilinService.Client;

public sealed class DependencyHub : IEquatable<DependencyHub>
{
    /// <summary>
    /// Every field has a public setter, so changing one after the hub is put in a hash-based
    /// collection changes its hash and breaks lookup there.
    /// </summary>
    private Root root;
    private ObservationRegistry options;
    private PeerFilterManager ipInfoContext;
    private DetectorNameResolver detectorNames;

    public DependencyHub(Root root, ObservationRegistry options, PeerFilterManager ipInfoContext, DetectorNameResolver detectorNames)
    {
        this.root = root;
        this.options = options;
        this.ipInfoContext = ipInfoContext;
        this.detectorNames = detectorNames;
    }

    /// <summary>
    /// Clone uses this constructor, so a clone holds the same four field values as the source.
    /// </summary>
    protected DependencyHub(DependencyHub other)
    {
        root = other.root;
        options = other.options;
        ipInfoContext = other.ipInfoContext;
        detectorNames = other.detectorNames;
    }

    /// <summary>
    /// The class is sealed, so this marker is the same for every instance and never makes two hubs
    /// unequal.
    /// </summary>
    protected Type EqualityContract()
    {
        return typeof(DependencyHub);
    }

    public Root GetRoot()
    {
        return root;
    }

    public void SetRoot(Root value)
    {
        root = value;
    }

    public ObservationRegistry GetOptions()
    {
        return options;
    }

    public void SetOptions(ObservationRegistry value)
    {
        options = value;
    }

    public PeerFilterManager IPInfoContext
    {
        get { return ipInfoContext; }
        set { ipInfoContext = value; }
    }

    public DetectorNameResolver GetDetectorNames()
    {
        return detectorNames;
    }

    public void SetDetectorNames(DetectorNameResolver value)
    {
        detectorNames = value;
    }

    public override string ToString()
    {
        var builder = new StringBuilder(StringTable.Lookup(-274430987));
        builder.Append(StringTable.Lookup(-274346812));
        // PrintMembers always returns true here, so a space always comes before the closing brace.
        if (PrintMembers(builder))
        {
            builder.Append(' ');
        }
        builder.Append('}');
        return builder.ToString();
    }

    protected bool PrintMembers(StringBuilder builder)
    {
        // Throws InsufficientExecutionStackException when the stack is nearly used up, which stops
        // runaway recursion if a member's text leads back into this hub.
        RuntimeHelpers.EnsureSufficientExecutionStack();
        builder.Append(StringTable.Lookup(-274431481));
        // Appending a null object adds nothing, so a null member leaves its label with no value
        // after it.
        builder.Append((object)GetRoot());
        builder.Append(StringTable.Lookup(-274431439));
        builder.Append((object)GetOptions());
        builder.Append(StringTable.Lookup(-274431520));
        builder.Append((object)IPInfoContext);
        builder.Append(StringTable.Lookup(-274431408));
        builder.Append((object)GetDetectorNames());
        return true;
    }

    public static bool operator !=(DependencyHub left, DependencyHub right)
    {
        return !(left == right);
    }

    public static bool operator ==(DependencyHub left, DependencyHub right)
    {
        // Two nulls are equal, a null left with a non-null right is not, and a non-null left
        // defers to Equals.
        return ReferenceEquals(left, right) || (left is not null && left.Equals(right));
    }

    public override int GetHashCode()
    {
        // Each step multiplies the running hash by the constant and adds the next field's hash,
        // with null fields adding zero.
        int hash = EqualityComparer<Type>.Default.GetHashCode(EqualityContract());
        hash = hash * -1521134295 + EqualityComparer<Root>.Default.GetHashCode(root);
        hash = hash * -1521134295 + EqualityComparer<ObservationRegistry>.Default.GetHashCode(options);
        hash = hash * -1521134295 + EqualityComparer<PeerFilterManager>.Default.GetHashCode(ipInfoContext);
        hash = hash * -1521134295 + EqualityComparer<DetectorNameResolver>.Default.GetHashCode(detectorNames);
        return hash;
    }

    public override bool Equals(object obj)
    {
        // The as cast yields null for a non-hub object, so the call returns false.
        return Equals(obj as DependencyHub);
    }

    public bool Equals(DependencyHub other)
    {
        if (ReferenceEquals(this, other))
        {
            return true;
        }
        // Each collaborator is compared with its own Equals, so reference-equal or value-equal
        // fields decide the result.
        return other is not null
            && EqualityContract() == other.EqualityContract()
            && EqualityComparer<Root>.Default.Equals(root, other.root)
            && EqualityComparer<ObservationRegistry>.Default.Equals(options, other.options)
            && EqualityComparer<PeerFilterManager>.Default.Equals(ipInfoContext, other.ipInfoContext)
            && EqualityComparer<DetectorNameResolver>.Default.Equals(detectorNames, other.detectorNames);
    }

    public DependencyHub Clone()
    {
        return new DependencyHub(this);
    }

    /// <summary>
    /// Lets callers write var (root, options, ipInfo, names) = hub.
    /// </summary>
    public void Deconstruct(out Root root, out ObservationRegistry options, out PeerFilterManager ipInfoContext, out DetectorNameResolver detectorNames)
    {
        root = GetRoot();
        options = GetOptions();
        ipInfoContext = IPInfoContext;
        detectorNames = GetDetectorNames();
    }
}
