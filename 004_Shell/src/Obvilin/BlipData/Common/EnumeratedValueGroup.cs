using System;
using System.Collections.Generic;
using System.Collections.Immutable;

namespace Obvilin.BlipData.Common;

/// <summary>
///   The registered keys of an <see cref="EnumeratedValue" />, categorised into groups.
/// </summary>
public class EnumeratedValueGroup : BlipDataShapeInstance, IEquatable<EnumeratedValueGroup>,
    IKeyedShape<EnumeratedValueGroup, string>, IKeyProvider<string>, IShape
{
    /// <summary>
    /// The constructor stores both arguments as given. It does not copy or validate them.
    /// </summary>
    public EnumeratedValueGroup
    (
        string identifier,
        ImmutableDictionary<string, EnumeratedValue> values
    )
    {
        Identifier = identifier;
        Values = values;
    }

    /// <summary>
    /// Groups are keyed by Identifier. This selector must give the same value as ShapeKey.
    /// </summary>
    public static Func<EnumeratedValueGroup, string> ShapeKeySelector { get; } = sh => sh.Identifier;

    /// <summary>
    ///   The identifier of the group.
    /// </summary>
    public string Identifier { get; }

    /// <summary>
    ///   A dictionary of <see cref="EnumeratedValue.Identifier" /> values with their corresponding <see cref="EnumeratedValue" />.
    /// </summary>
    public ImmutableDictionary<string, EnumeratedValue> Values { get; }

    public string ShapeKey => Identifier;

    internal static string ShapeName => "EnumeratedValueGroup";
    /// <summary>
    /// nameof yields the bare type name, so renaming EnumeratedValue changes the second string. The
    /// literal "Values" stays fixed.
    /// </summary>
    internal static IEnumerable<string> EnumerateSubItems()
    {
        yield return "Values";
        yield return nameof(EnumeratedValue);
    }

    public override bool Equals(object? obj)
    {
        if (obj is not EnumeratedValueGroup shape)
        {
            return false;
        }

        return Equals(shape);
    }

    /// <summary>
    /// Two nulls are equal. A null and a non-null instance are not.
    /// </summary>
    public static bool operator ==(EnumeratedValueGroup? a, EnumeratedValueGroup? b)
    {
        if (a is not null && b is not null)
        {
            return a.Equals(b);
        }

        return a is null && b is null;
    }

    public static bool operator !=(EnumeratedValueGroup? a, EnumeratedValueGroup? b)
    {
        return !(a == b);
    }

    /// <summary>
    /// Values is compared by content. Two groups with the same identifier and separately built
    /// dictionaries holding the same entries are equal.
    /// </summary>
    public bool Equals(EnumeratedValueGroup? other)
        => Identifier == other.Identifier &&
           (ReferenceEquals(Values, other.Values) || ValuesEqual(Values, other.Values));

    private static bool ValuesEqual
    (
        ImmutableDictionary<string, EnumeratedValue> a,
        ImmutableDictionary<string, EnumeratedValue> b
    )
    {
        if (a is null || b is null || a.Count != b.Count)
        {
            return false;
        }

        foreach (var pair in a)
        {
            if (!b.TryGetValue(pair.Key, out var value) ||
                !EqualityComparer<EnumeratedValue>.Default.Equals(pair.Value, value))
            {
                return false;
            }
        }

        return true;
    }
}
