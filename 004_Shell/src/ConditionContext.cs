#nullable enable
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
}
