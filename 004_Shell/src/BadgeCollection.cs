/*
 * Wraps a read-only list of Badge items in a mutable holder with value-style equality. The
 * constructors take either a list or a single badge, and the protected copy constructor used by
 * Clone shares the source's list rather than copying it. Equality and hashing both combine the
 * exact type with the list as judged by the default comparer, so equal collections hash alike.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text;
using Obvilin.Console.Windows;

[ByteData(0)]
[Kind(1)]
public sealed class BadgeCollection : IEquatable<BadgeCollection?>
{
    public BadgeCollection(IReadOnlyList<Badge> children)
    {
        // Stores the given list reference as is, so changes made to that underlying list elsewhere
        // show up here.
        this.items = children;
    }

    /// <summary>
    /// Wraps the single badge in an InlineList so both public constructors end up filling the same
    /// list field.
    /// </summary>
    public BadgeCollection(Badge child) : this(new InlineList<Badge>(child))
    {
    }

    protected BadgeCollection(BadgeCollection original)
    {
        // A clone and its source share one list until SetItems replaces it on either of them.
        this.items = original.items;
    }

    protected Type ExactType()
    {
        return typeof(BadgeCollection);
    }

    public IReadOnlyList<Badge> GetItems()
    {
        return this.items;
    }

    public void SetItems(IReadOnlyList<Badge> value)
    {
        this.items = value;
    }

    public override string ToString()
    {
        // Joins the items with a separator and wraps them in a prefix and suffix, all three
        // fetched from StringTable.
        return StringTable.Lookup(-274398045) + string.Join<Badge>(StringTable.Lookup(-274365808), this.GetItems()) + StringTable.Lookup(-274370737);
    }

    public static BadgeCollection Empty()
    {
        // Returns the same instance on every call, built over an empty array.
        return BadgeCollection.empty;
    }

    protected bool AppendTo(StringBuilder output)
    {
        // Throws instead of overflowing the stack when nested items recurse deeply.
        RuntimeHelpers.EnsureSufficientExecutionStack();
        output.Append(StringTable.Lookup(-274397758));
        output.Append(this.GetItems());
        return true;
    }

    [Kind(2)]
    public static bool operator !=(BadgeCollection? left, BadgeCollection? right)
    {
        return !(left == right);
    }

    [Kind(2)]
    public static bool operator ==(BadgeCollection? left, BadgeCollection? right)
    {
        // The reference check covers both-null and same-object; otherwise a null left gives false
        // and a non-null left defers to Equals.
        return (object?)left == (object?)right || ((object?)left != null && left.Equals(right));
    }

    public override int GetHashCode()
    {
        // Hashes the same two parts that Equals compares, so equal collections get equal hashes.
        return EqualityComparer<Type>.Default.GetHashCode(this.ExactType()) * -1521134295 + EqualityComparer<IReadOnlyList<Badge>>.Default.GetHashCode(this.items);
    }

    [Kind(2)]
    public override bool Equals(object? obj)
    {
        return this.Equals(obj as BadgeCollection);
    }

    [Kind(2)]
    public bool Equals(BadgeCollection? other)
    {
        // Equal only if other is non-null, has the same exact type and the default comparer
        // reports both lists equal.
        return (object)this == (object?)other || ((object?)other != null && this.ExactType() == other.ExactType() && EqualityComparer<IReadOnlyList<Badge>>.Default.Equals(this.items, other.items));
    }

    public BadgeCollection Clone()
    {
        return new BadgeCollection(this);
    }

    public void CopyItems(out IReadOnlyList<Badge> children)
    {
        // Hands out the stored list itself, not a copy.
        children = this.GetItems();
    }

    private IReadOnlyList<Badge> items;

    private static readonly BadgeCollection empty = new BadgeCollection(Array.Empty<Badge>());
}
