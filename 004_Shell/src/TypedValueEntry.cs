/*
 * Wraps a service configuration record and renders it as one bracketed, comma-separated line.
 * ToString maps the concrete type of the Schedule value to a field kind, which is used to format
 * the policy flags. FormatValue then renders the schedule itself.
 */
using System;

public sealed class TypedValueEntry : IFilterNodeModel
{
    private readonly ServiceConfigRecord _configuration;

    // Constructors
    public TypedValueEntry(
        ServiceConfigRecord configuration,
        Guid sessionID)
        : base(sessionID)
    {
        _configuration = configuration;
    }

    public override string ToString()
    {
        // List types map to their element kind, so LongListPayload gives Long and CountryCodeList
        // gives String. Any unlisted Schedule type throws ArgumentOutOfRangeException.
        ExtraFieldKind blipType = this.Context().Schedule switch
        {
            UnionBase x when x is BoolLiteral => ExtraFieldKind.Boolean,
            UnionBase x when x is LongValue => ExtraFieldKind.Long,
            UnionBase x when x is RuleValue => ExtraFieldKind.String,
            UnionBase x when x is LongListPayload => ExtraFieldKind.Long,
            UnionBase x when x is CountryCodeList => ExtraFieldKind.String,
            UnionBase x when x is TimestampMessage => ExtraFieldKind.TimestampUTC,
            _ => throw new ArgumentOutOfRangeException(nameof(blipType))
        };

        return $"[{this.Context().DisplayName}, " +
            $"{this.Context().ServiceUrl}, " +
            $"{this.Context().Settings}, " +
            $"{BitFlagFormatter.Format(this.Context().Policy, blipType)}, " +
            $"{TypedValueEntry.FormatValue(this.Context().Schedule)}]";
    }

    public ServiceConfigRecord Context() =>
        _configuration;

    /// <summary>
    /// Lists are joined with a comma and a space, so the values 1, 2 and 3 give "1, 2, 3".
    /// Timestamps use the universal sortable "u" format.
    /// </summary>
    internal static string FormatValue(UnionBase type) =>
        type switch
        {
            BoolLiteral x => $"{x.Value}",
            LongValue x => $"{x.Value}",
            RuleValue x => $"{x.Value}",
            LongListPayload x => $"{String.Join(", ", x.Values)}",
            CountryCodeList x => $"{String.Join(", ", x.Value)}",
            TimestampMessage x => $"{x.Value:u}",
            _ => throw new ArgumentOutOfRangeException(nameof(type))
        };
}
