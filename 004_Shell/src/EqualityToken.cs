using System;
using System.Collections.Generic;
using System.Diagnostics.Contracts;

/// <summary>
/// Defines a hash-based identifier for a mutable reference type.
/// </summary>
public sealed class EqualityToken
{
    /// <summary>
    /// HashCode.Combine is seeded per process, so tokens compare only within one run and must not
    /// be persisted.
    /// </summary>
    private readonly int hashCode;
    private EqualityToken(int hashCode) { this.hashCode = hashCode; }

    public override int GetHashCode() { return this.hashCode; }

    public override bool Equals(object obj) { return obj is EqualityToken other && other.hashCode == this.hashCode; }

    /// <summary>
    /// Creates an EqualityToken based on given values.
    /// </summary>
    /// <param name="values">Values represented in the EqualityToken.</param>
    /// <returns>EqualityToken of the given values.</returns>
    [Pure]
    public static EqualityToken Of<T>(T values)
    {
        var builder = CreateBuilder();
        // An argument whose static type is a concrete collection binds to this overload rather
        // than to the IEnumerable one, so the collection object itself is hashed, not its items.
        builder.Combine(values);
        return builder.Finish();
    }

    [Pure]
    public static EqualityToken Of<T1, T2>(T1 value1, T2 value2)
    {
        var builder = CreateBuilder();
        builder.Combine(value1, value2);
        return builder.Finish();
    }

    [Pure]
    public static EqualityToken Of<T1, T2, T3>(T1 value1, T2 value2, T3 value3)
    {
        var builder = CreateBuilder();
        builder.Combine(value1, value2, value3);
        return builder.Finish();
    }

    [Pure]
    public static EqualityToken Of<T1, T2, T3, T4>(T1 value1, T2 value2, T3 value3, T4 value4)
    {
        var builder = CreateBuilder();
        builder.Combine(value1, value2, value3, value4);
        return builder.Finish();
    }

    [Pure]
    public static EqualityToken Of<T>(IEnumerable<T> enumerable)
    {
        var builder = CreateBuilder();

        // View models contribute their Identity instead of the instance. Order counts: the same
        // items in a different order give a different token.
        foreach (var item in enumerable)
            if (item is IPresenceEditorViewModel viewModel)
                builder.Combine(viewModel.CurrentEqualityToken);
            else
                builder.Combine(item);

        return builder.Finish();
    }

    [Pure]
    public static EqualityToken Of(IEnumerable<EqualityToken> enumerable)
    {
        var builder = CreateBuilder();

        // Each token's hash is combined in sequence, so order matters here too.
        foreach (var token in enumerable)
            builder.Combine(token.GetHashValue());

        return builder.Finish();
    }

    public int GetHashValue()
    {
        return this.hashCode;
    }

    public interface IHashBuilder
    {
        void Combine<T>(T value);
        void Combine<T1, T2>(T1 value1, T2 value2);
        void Combine<T1, T2, T3>(T1 value1, T2 value2, T3 value3);
        void Combine<T1, T2, T3, T4>(T1 value1, T2 value2, T3 value3, T4 value4);
        EqualityToken Finish();
    }

    private sealed class HashBuilder : IHashBuilder
    {
        private int hashCode;

        public HashBuilder(int hashCode)
        {
            this.hashCode = hashCode;
        }

        public void Combine<T>(T value)
        {
            this.hashCode = HashCode.Combine(this.hashCode, value);
        }

        public EqualityToken Finish()
        {
            return new EqualityToken(this.hashCode);
        }

        public void Combine<T1, T2>(T1 value1, T2 value2)
        {
            this.hashCode = HashCode.Combine(this.hashCode, value1, value2);
        }

        public void Combine<T1, T2, T3>(T1 value1, T2 value2, T3 value3)
        {
            this.hashCode = HashCode.Combine(this.hashCode, value1, value2, value3);
        }

        public void Combine<T1, T2, T3, T4>(T1 value1, T2 value2, T3 value3, T4 value4)
        {
            this.hashCode = HashCode.Combine(this.hashCode, value1, value2, value3, value4);
        }
    }

    public static IHashBuilder CreateBuilder()
    {
        // Every fresh builder starts from 0, so equal inputs in the same process give equal
        // tokens.
        return new HashBuilder(0);
    }

    public IHashBuilder ToBuilder()
    {
        // Continues from this token's hash, so further values extend it; the result differs from
        // building the same values from scratch.
        return new HashBuilder(this.hashCode);
    }
}
