/*
 * Mutable pair of strings with value equality. Two instances are equal when their runtime type and
 * both strings match, and the hash is built from the same three parts. ToString writes a prefix
 * taken from the table, followed by both members. Clone makes a copy through the private copy
 * constructor, and Deconstruct returns both strings.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text;

public sealed class StringPair3 : IEquatable<StringPair3>
{
    private string first;
    private string second;

    public StringPair3(string first, string second)
    {
        this.first = first;
        this.second = second;
    }

    private StringPair3(StringPair3 other)
    {
        this.first = other.first;
        this.second = other.second;
    }

    private Type GetRuntimeType() => typeof(StringPair3);

    public string GetFirst() => this.first;

    public void SetFirst(string value) => this.first = value;

    public string GetSecond() => this.second;

    public void SetSecond(string value) => this.second = value;

    public override string ToString()
    {
        // The text is a table prefix, a second table entry, the members, then a space and a
        // closing brace; AppendMembers returns true on every call, so the space is always written.
        var builder = new StringBuilder(StringTable.Lookup(-274430290));
        builder.Append(StringTable.Lookup(-274346812));
        if (this.AppendMembers(builder))
        {
            builder.Append(' ');
        }

        builder.Append('}');
        return builder.ToString();
    }

    private bool AppendMembers(StringBuilder builder)
    {
        // When the stack is close to running out, this throws InsufficientExecutionStackException
        // instead of letting the stack overflow.
        RuntimeHelpers.EnsureSufficientExecutionStack();
        builder.Append(StringTable.Lookup(-274430266));
        builder.Append(this.GetFirst());
        builder.Append(StringTable.Lookup(-274430210));
        builder.Append(this.GetSecond());
        return true;
    }

    public static bool operator !=(StringPair3? left, StringPair3? right) => !(left == right);

    /// <summary>
    /// Two nulls compare equal; if only one side is null the result is false, because left is
    /// checked before Equals is called.
    /// </summary>
    public static bool operator ==(StringPair3? left, StringPair3? right)
        => ReferenceEquals(left, right) || (left is not null && left.Equals(right));

    public override int GetHashCode()
    {
        // Calling SetFirst or SetSecond changes this hash, so an instance must not be changed
        // while it is a key in a hashed collection.
        return ((EqualityComparer<Type>.Default.GetHashCode(this.GetRuntimeType()) * -1521134295)
                + EqualityComparer<string>.Default.GetHashCode(this.first)) * -1521134295
               + EqualityComparer<string>.Default.GetHashCode(this.second);
    }

    public override bool Equals(object? obj) => this.Equals(obj as StringPair3);

    public bool Equals(StringPair3? other)
    {
        return ReferenceEquals(this, other)
               || (other is not null
                   && this.GetRuntimeType() == other.GetRuntimeType()
                   && EqualityComparer<string>.Default.Equals(this.first, other.first)
                   && EqualityComparer<string>.Default.Equals(this.second, other.second));
    }

    public StringPair3 Clone() => new StringPair3(this);

    public void Deconstruct(out string first, out string second)
    {
        first = this.GetFirst();
        second = this.GetSecond();
    }
}
