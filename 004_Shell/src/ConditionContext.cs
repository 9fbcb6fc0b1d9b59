#nullable enable
using System;
using Obvilin.Service.Shared;
/// <summary>
/// A field a condition can test: its identifier, the detector and value group it comes from (none
/// for the fields every observation has), its kind and what it holds.
/// </summary>
public sealed class ConditionContext
{
    public ConditionContext(string identifier, string? detectorInfoId, string? enumeratedValueGroupIdentifier, ExtraFieldKind type, FieldCharacteristic characteristic)
    {
        Identifier = identifier;
        DetectorInfoId = detectorInfoId;
        EnumeratedValueGroupIdentifier = enumeratedValueGroupIdentifier;
        Type = type;
        Characteristic = characteristic;
    }

    public string Identifier { get; }

    public string? DetectorInfoId { get; }

    public string? EnumeratedValueGroupIdentifier { get; }

    public ExtraFieldKind Type { get; }

    public FieldCharacteristic Characteristic { get; }

    /// <summary>
    /// A new condition on this field for the owner's tree, with the value the field's editor starts
    /// from: an address an InSubnet test on empty text, a country code an In test on no country,
    /// any other field an Equal test on true, 0, empty text or now.
    /// </summary>
    public IFilterNodeModel CreateNode(Guid ownerId)
    {
        var (mode, value) = Type switch
        {
            ExtraFieldKind.Boolean => (CombineMode.Equal, (UnionBase)new BoolLiteral(true)),
            ExtraFieldKind.Long => (CombineMode.Equal, new LongValue(0L)),
            ExtraFieldKind.TimestampUTC => (CombineMode.Equal, new TimestampMessage(DateTime.UtcNow)),
            _ when Characteristic == FieldCharacteristic.IPAddress => (CombineMode.InSubnet, new RuleValue(string.Empty)),
            _ when Characteristic == FieldCharacteristic.ISO3166_1CountryCode => (CombineMode.In, new CountryCodeList(Array.Empty<string>())),
            _ => (CombineMode.Equal, new RuleValue(string.Empty)),
        };
        return new TypedValueEntry(new ServiceConfigRecord(DetectorInfoId, Identifier, mode, value, ConditionComponentFieldOperatorFlags.None, null), ownerId);
    }
}
