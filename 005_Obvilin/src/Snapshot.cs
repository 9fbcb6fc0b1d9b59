/*
 * Holds a string-to-string map and a list of long ids behind get and set methods, and adds
 * record-style equality, hashing, text output, cloning and deconstruction. Equality and hashing
 * combine the snapshot type with the two collection objects. The collections are compared through
 * their own Equals, not element by element.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text;

sealed class Snapshot : IEquatable<Snapshot>
{
    IReadOnlyDictionary<string, string> values;

    IReadOnlyList<long> ids;

    public Snapshot(IReadOnlyDictionary<string, string> values, IReadOnlyList<long> ids)
    {
        this.values = values;
        this.ids = ids;
    }

    /// <summary>
    /// Used by Clone; copies only the two references, so the clone shares the same dictionary and
    /// list as the original.
    /// </summary>
    protected Snapshot(Snapshot original)
    {
        values = original.values;
        ids = original.ids;
    }

    protected Type GetSnapshotType() => typeof(Snapshot);

    public IReadOnlyDictionary<string, string> GetValues()
    {
        return values;
    }

    public void SetValues(IReadOnlyDictionary<string, string> values)
    {
        this.values = values;
    }

    public IReadOnlyList<long> GetIds()
    {
        return ids;
    }

    public void SetIds(IReadOnlyList<long> ids)
    {
        this.ids = ids;
    }

    /// <summary>
    /// Builds the text from two StringTable lookups, then the members, then a closing brace;
    /// PrintMembers always returns true, so a space always comes before the brace.
    /// </summary>
    public override string ToString()
    {
        StringBuilder builder = new StringBuilder();
        builder.Append(StringTable.GetPropertyName(-1584630592));
        builder.Append(StringTable.GetPropertyName(-1584578740));
        if (PrintMembers(builder))
        {
            builder.Append(' ');
        }
        builder.Append('}');
        return builder.ToString();
    }

    protected bool PrintMembers(StringBuilder builder)
    {
        // Throws instead of overflowing the stack if member printing recurses too deeply.
        RuntimeHelpers.EnsureSufficientExecutionStack();
        builder.Append(StringTable.GetPropertyName(-1584630624));
        // Append(object) uses each collection's ToString, which is not a listing of its elements.
        builder.Append(GetValues());
        builder.Append(StringTable.GetPropertyName(-1584630606));
        builder.Append(GetIds());
        return true;
    }

    public static bool operator !=(Snapshot left, Snapshot right
    )
    {
        return !(left == right);
    }

    public static bool operator ==(Snapshot left, Snapshot right
    )
    {
        // The reference check returns true when both sides are null; a null left side with a
        // non-null right side gives false without calling Equals.
        return (object)left == right || (object)left != null && left.Equals(right);
    }

    public override int GetHashCode()
    {
        // Reads the current fields, so the hash changes after SetValues or SetIds.
        return (EqualityComparer<Type>.Default.GetHashCode(GetSnapshotType()) * -1521134295 + EqualityComparer<IReadOnlyDictionary<string, string>>.Default.GetHashCode(values)) * -1521134295 + EqualityComparer<IReadOnlyList<long>>.Default.GetHashCode(ids);
    }

    public override bool Equals(object obj)
    {
        return Equals(obj as Snapshot);
    }

    public bool Equals(Snapshot other)
    {
        // GetSnapshotType always returns typeof(Snapshot), so the type check passes for any two
        // Snapshot instances.
        return (object)this == other || (object)other != null && GetSnapshotType() == other.GetSnapshotType() && EqualityComparer<IReadOnlyDictionary<string, string>>.Default.Equals(values, other.values
        ) && EqualityComparer<IReadOnlyList<long>>.Default.Equals(ids, other
        .ids);
    }

    public Snapshot Clone()
    {
        return new Snapshot(this);
    }

    public void Deconstruct(out IReadOnlyDictionary<string, string> values, out IReadOnlyList<long> ids)
    {
        values = GetValues();
        ids = GetIds();
    }
}
