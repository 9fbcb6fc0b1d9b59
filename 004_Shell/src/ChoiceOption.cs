/*
 * Pairs a text label with an enum value as a value-style object. Two instances are equal when both
 * label and value match, and the hash, text form, clone and deconstruction all use the same two
 * fields. Init accessors let an object initializer override either field at construction, and
 * nothing changes them after that.
 */
#nullable enable
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text;

public sealed class ChoiceOption<T0> : IEquatable<ChoiceOption<T0>> where T0 : Enum {
    private readonly string _label;
    private readonly T0 _value;

    public ChoiceOption(
            string label,
            T0 value
    ) {
        _label = label;
        _value = value;
    }


    /// <summary>
    /// Copy constructor behind Clone; it carries both fields over unchanged.
    /// </summary>
    protected ChoiceOption(ChoiceOption<T0> original) {
        _label = original._label;
        _value = original._value;
    }


    /// <summary>
    /// Returns a fixed type whatever the instance, so the type check in Equals never fails between
    /// two instances of this sealed class.
    /// </summary>
    protected Type GetRuntimeType() {
        return typeof(ChoiceOption<T0>);
    }


    public string Label {
        get {
            return _label;
        }
        init {
            _label = value;
        }
    }

    public T0 Value {
        get {
            return _value;
        }
        init {
            _value = value;
        }
    }


    /// <summary>
    /// The text is a looked-up prefix, then the fields from AppendFields, a space and a closing
    /// brace; the space is always written because AppendFields always returns true.
    /// </summary>
    public override string ToString() {
        StringBuilder resultBuilder = new StringBuilder(StringTable.Lookup(-274369269));
        resultBuilder.Append(StringTable.Lookup(-274346812));
        if (AppendFields(resultBuilder)) {
            resultBuilder.Append(' ');
        }

        resultBuilder.Append('}');
        return resultBuilder.ToString();
    }


    protected bool AppendFields(StringBuilder resultBuilder) {
        // Throws InsufficientExecutionStackException when the stack is nearly used up, so a deeply
        // nested ToString chain fails with that exception instead of overflowing.
        RuntimeHelpers.EnsureSufficientExecutionStack();
        resultBuilder.Append(StringTable.Lookup(-274369242));
        resultBuilder.Append(Label);
        resultBuilder.Append(StringTable.Lookup(-274369193));
        resultBuilder.Append(Value);
        return true;
    }


    public static bool operator !=(ChoiceOption<T0>? left, ChoiceOption<T0>? right) {
        return !(left == right);
    }


    public static bool operator ==(ChoiceOption<T0>? left, ChoiceOption<T0>? right) {
        // ReferenceEquals makes two nulls equal; a null left side with a non-null right side gives
        // false without calling Equals.
        return ReferenceEquals(left, right) || left is not null && left.Equals(right);
    }


    public override int GetHashCode() {
        return (EqualityComparer<Type>.Default.GetHashCode(GetRuntimeType()) * -1521134295 + EqualityComparer<string>.Default.GetHashCode(_label)) * -1521134295 + EqualityComparer<T0>.Default.GetHashCode(_value);
    }


    public override bool Equals(object? obj) {
        return Equals(obj as ChoiceOption<T0>);
    }


    public bool Equals(ChoiceOption<T0>? other) {
        return ReferenceEquals(this, other) || other is not null && GetRuntimeType() == other.GetRuntimeType() && EqualityComparer<string>.Default.Equals(_label, other._label) && EqualityComparer<T0>.Default.Equals(_value, other._value);
    }


    public ChoiceOption<T0> Clone() {
        return new ChoiceOption<T0>(this);
    }

    public void Deconstruct(out string label, out T0 value) {
        label = Label;
        value = Value;
    }
}
