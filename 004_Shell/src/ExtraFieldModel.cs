/*
 * Holds the settings of one extra field: name, identifier, kind, optional range, an enabled flag
 * and two optional enumerated-value references. Name, kind, range and enabled can be changed
 * through their Set methods, while identifier, value group and metadata are fixed once the
 * constructor or an object initializer has run. Equality, hashing, ToString, Deconstruct and the
 * copy constructor each cover all seven fields, so a new field has to be added to every one of
 * them.
 */
#nullable enable
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text;
using Obvilin.BlipData.Common;
using Obvilin.Service.Shared;

public sealed class ExtraFieldModel : IEquatable<ExtraFieldModel> {
    private string _name;
    private readonly string _identifier;
    private ExtraFieldKind _valueType;
    private FieldCharacteristic? _range;
    private bool _enabled;
    private readonly EnumeratedValueGroup? _valueGroup;
    private readonly EnumeratedValueGroupModel? _metadata;

    public ExtraFieldModel(
            string name,
            string identifier,
            ExtraFieldKind valueType,
            FieldCharacteristic? range,
            bool enabled,
            EnumeratedValueGroup? valueGroup,
            EnumeratedValueGroupModel? metadata
    ) {
        _name = name;
        _identifier = identifier;
        _valueType = valueType;
        _range = range;
        _enabled = enabled;
        _valueGroup = valueGroup;
        _metadata = metadata;
    }

    /// <summary>
    /// Copy constructor behind Clone; it assigns each of the seven fields, so calling setters on
    /// the clone leaves the original's fields untouched.
    /// </summary>
    protected ExtraFieldModel(ExtraFieldModel original) {
        _name = original._name;
        _identifier = original._identifier;
        _valueType = original._valueType;
        _range = original._range;
        _enabled = original._enabled;
        _valueGroup = original._valueGroup;
        _metadata = original._metadata;
    }

    /// <summary>
    /// Constant result, so the runtime-type check in Equals always passes for two non-null
    /// instances.
    /// </summary>
    protected Type GetRuntimeType() {
        return typeof(ExtraFieldModel);
    }

    public string GetName() {
        return _name;
    }

    /// <summary>
    /// This field feeds GetHashCode and Equals, so changing it on an instance stored as a key in a
    /// hash-based collection leaves it filed under its old hash.
    /// </summary>
    public void SetName(string name) {
        _name = name;
    }

    public string Identifier {
        get {
            return _identifier;
        }
        init {
            _identifier = value;
        }
    }

    public ExtraFieldKind GetValueType() {
        return _valueType;
    }

    public void SetValueType(ExtraFieldKind valueType) {
        _valueType = valueType;
    }

    public FieldCharacteristic? GetRange() {
        return _range;
    }

    public void SetRange(FieldCharacteristic? range) {
        _range = range;
    }

    public bool GetEnabled() {
        return _enabled;
    }

    public void SetEnabled(bool enabled) {
        _enabled = enabled;
    }

    public EnumeratedValueGroup? ValueGroup {
        get {
            return _valueGroup;
        }
        init {
            _valueGroup = value;
        }
    }

    public EnumeratedValueGroupModel? Metadata {
        get {
            return _metadata;
        }
        init {
            _metadata = value;
        }
    }

    /// <summary>
    /// Writes a looked-up prefix, the labelled fields from AppendFields, a space and a closing
    /// brace; the space is always written because AppendFields returns true.
    /// </summary>
    public override string ToString() {
        StringBuilder builder = new StringBuilder(StringTable.Lookup(-274380027));
        builder.Append(StringTable.Lookup(-274346812));
        if (AppendFields(builder)) {
            builder.Append(' ');
        }

        builder.Append('}');
        return builder.ToString();
    }

    protected bool AppendFields(StringBuilder builder) {
        // Guards against stack exhaustion when nested values' own ToString calls recurse deeply,
        // throwing instead of overflowing.
        RuntimeHelpers.EnsureSufficientExecutionStack();
        builder.Append(StringTable.Lookup(-274379996));
        builder.Append(GetName());
        builder.Append(StringTable.Lookup(-274379938));
        builder.Append(Identifier);
        builder.Append(StringTable.Lookup(-274379920));
        builder.Append(GetValueType().ToString());
        builder.Append(StringTable.Lookup(-274379936));
        builder.Append(GetRange().ToString());
        builder.Append(StringTable.Lookup(-274379874));
        builder.Append(GetEnabled().ToString());
        builder.Append(StringTable.Lookup(-274379872));
        // ValueGroup and Metadata go through Append(object), which writes nothing for null and
        // otherwise writes their ToString result.
        builder.Append(ValueGroup);
        builder.Append(StringTable.Lookup(-274379817));
        builder.Append(Metadata);
        return true;
    }

    public static bool operator !=(ExtraFieldModel? left, ExtraFieldModel? right) {
        return !(left == right);
    }

    public static bool operator ==(ExtraFieldModel? left, ExtraFieldModel? right) {
        return ReferenceEquals(left, right) || left is not null && left.Equals(right);
    }

    /// <summary>
    /// Starts from the type's hash, then for each field in declaration order multiplies the running
    /// value by a fixed constant and adds that field's hash. A null string contributes 0, so with a
    /// type hash of 1 and a null name the second step gives 1 * -1521134295 + 0 = -1521134295.
    /// Reordering these lines changes every hash.
    /// </summary>
    public override int GetHashCode() {
        int hash = EqualityComparer<Type>.Default.GetHashCode(GetRuntimeType());
        hash = hash * -1521134295 + EqualityComparer<string>.Default.GetHashCode(_name);
        hash = hash * -1521134295 + EqualityComparer<string>.Default.GetHashCode(_identifier);
        hash = hash * -1521134295 + EqualityComparer<ExtraFieldKind>.Default.GetHashCode(_valueType);
        hash = hash * -1521134295 + EqualityComparer<FieldCharacteristic?>.Default.GetHashCode(_range);
        hash = hash * -1521134295 + EqualityComparer<bool>.Default.GetHashCode(_enabled);
        hash = hash * -1521134295 + EqualityComparer<EnumeratedValueGroup?>.Default.GetHashCode(_valueGroup);
        hash = hash * -1521134295 + EqualityComparer<EnumeratedValueGroupModel?>.Default.GetHashCode(_metadata);
        return hash;
    }

    public override bool Equals(object? obj) {
        return Equals(obj as ExtraFieldModel);
    }

    public bool Equals(ExtraFieldModel? other) {
        // Identity short-circuit, so an instance is equal to itself without any field comparison.
        if (ReferenceEquals(this, other)) {
            return true;
        }

        if (other is null || GetRuntimeType() != other.GetRuntimeType()) {
            return false;
        }

        // Fields are compared in declaration order with each type's default comparer, and the
        // chain stops at the first mismatch. It must list the same fields as GetHashCode so that
        // equal instances hash alike.
        return EqualityComparer<string>.Default.Equals(_name, other._name)
            && EqualityComparer<string>.Default.Equals(_identifier, other._identifier)
            && EqualityComparer<ExtraFieldKind>.Default.Equals(_valueType, other._valueType)
            && EqualityComparer<FieldCharacteristic?>.Default.Equals(_range, other._range)
            && EqualityComparer<bool>.Default.Equals(_enabled, other._enabled)
            && EqualityComparer<EnumeratedValueGroup?>.Default.Equals(_valueGroup, other._valueGroup)
            && EqualityComparer<EnumeratedValueGroupModel?>.Default.Equals(_metadata, other._metadata);
    }

    public ExtraFieldModel Clone() {
        return new ExtraFieldModel(this);
    }

    public void Deconstruct(
            out string name,
            out string identifier,
            out ExtraFieldKind valueType,
            out FieldCharacteristic? range,
            out bool enabled,
            out EnumeratedValueGroup? valueGroup,
            out EnumeratedValueGroupModel? metadata
    ) {
        name = GetName();
        identifier = Identifier;
        valueType = GetValueType();
        range = GetRange();
        enabled = GetEnabled();
        valueGroup = ValueGroup;
        metadata = Metadata;
    }
}
