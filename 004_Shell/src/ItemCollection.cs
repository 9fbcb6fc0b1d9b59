/*
 * Wraps a read-only list of Item2 values with value-style equality, hashing, cloning and text
 * output. Equality and the hash both depend on the same two inputs: the fixed equality type and
 * the list object, compared through the default comparer. This keeps them consistent, and SetItems
 * changes both results because it replaces the list.
 */
#nullable enable
using System;
using System.Collections.Generic;

internal sealed class ItemCollection : IEquatable<ItemCollection>
{
    private IReadOnlyList<Item2> items;

    public ItemCollection(IReadOnlyList<Item2> initialItems)
    {
        items = initialItems;
    }

    protected ItemCollection(ItemCollection original)
    {
        // Copies only the list reference, so a collection made by Clone shares the same list
        // object with its original.
        items = original.items;
    }

    protected Type GetEqualityType()
    {
        return typeof(ItemCollection);
    }

    public IReadOnlyList<Item2> GetItems()
    {
        return items;
    }

    public void SetItems(IReadOnlyList<Item2> value)
    {
        items = value;
    }

    public override string ToString()
    {
        System.Text.StringBuilder builder = new System.Text.StringBuilder(StringTable.Lookup(-274369055));
        builder.Append(StringTable.Lookup(-274346812));
        // AppendFields always returns true, so a space is always written before the closing brace.
        if (AppendFields(builder))
        {
            builder.Append(' ');
        }
        builder.Append('}');
        return builder.ToString();
    }

    protected bool AppendFields(System.Text.StringBuilder builder)
    {
        // Throws InsufficientExecutionStackException when the stack is nearly exhausted, instead
        // of overflowing if the items' text output leads into further nested ToString calls.
        System.Runtime.CompilerServices.RuntimeHelpers.EnsureSufficientExecutionStack();
        builder.Append(StringTable.Lookup(-274369506));
        builder.Append((object)GetItems());
        return true;
    }

    public static bool operator !=(ItemCollection? left, ItemCollection? right)
    {
        return !(left == right);
    }

    public static bool operator ==(ItemCollection? left, ItemCollection? right)
    {
        // Identical references are equal, and this includes two nulls. A null left operand with a
        // non-null right one is unequal.
        return (object?)left == (object?)right || ((object?)left != null && left.Equals(right));
    }

    public override int GetHashCode()
    {
        return EqualityComparer<Type>.Default.GetHashCode(GetEqualityType()) * -1521134295 + EqualityComparer<IReadOnlyList<Item2>>.Default.GetHashCode(items);
    }

    public override bool Equals(object? obj)
    {
        return Equals(obj as ItemCollection);
    }

    public bool Equals(ItemCollection? other)
    {
        return (object)this == (object?)other || ((object?)other != null && GetEqualityType() == other.GetEqualityType() && EqualityComparer<IReadOnlyList<Item2>>.Default.Equals(items, other.items));
    }

    public ItemCollection Clone()
    {
        return new ItemCollection(this);
    }

    public void CopyItems(out IReadOnlyList<Item2> result)
    {
        result = GetItems();
    }
}
