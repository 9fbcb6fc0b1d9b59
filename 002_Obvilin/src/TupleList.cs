/*
 * Defines two sealed, immutable generic holders with value semantics: ConditionPair keeps two
 * values and AuditRecord keeps five. Each takes all its values in the constructor and exposes them
 * through read-only properties. Each builds ToString, Equals and GetHashCode from every field in
 * declaration order through EqualityComparer<T>.Default, so instances that compare equal also get
 * equal hashes.
 */
using System.Collections.Generic;
using System.Diagnostics;

internal sealed class ConditionPair<T0, T1>
{
    /// <summary>
    /// Backing fields are hidden from debugger variable windows, so only the public properties
    /// show; the DebuggerHidden members are stepped over by the debugger.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly T0 subject;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly T1 conditions;

    [DebuggerHidden]
    public ConditionPair(T0 subject, T1 conditions)
    {
        this.subject = subject;
        this.conditions = conditions;
    }

    public T0 Subject
    {
        get { return subject; }
    }

    public T1 allConditions
    {
        get { return conditions; }
    }

    [DebuggerHidden]
    public override string ToString()
    {
        // Interleaves resolved separator strings with the two values; a null value appends
        // nothing.
        System.Text.StringBuilder builder = new System.Text.StringBuilder();
        builder.Append(StringResolver.GetString(2036268512));
        builder.Append(subject);
        builder.Append(StringResolver.GetString(2036267906));
        builder.Append(conditions);
        builder.Append(StringResolver.GetString(2036266016));
        return builder.ToString();
    }

    [DebuggerHidden]
    public override bool Equals(object obj)
    {
        // The as-cast makes any other type unequal, including a ConditionPair with other type
        // arguments; EqualityComparer<T>.Default also handles null fields.
        ConditionPair<T0, T1> other = obj as ConditionPair<T0, T1>;
        return other != null &&
               EqualityComparer<T0>.Default.Equals(subject, other.subject) &&
               EqualityComparer<T1>.Default.Equals(conditions, other.conditions);
    }

    [DebuggerHidden]
    public override int GetHashCode()
    {
        // Starts from a fixed seed and, for each field in order, multiplies by a fixed constant
        // and adds that field's hash, wrapping on overflow in the default unchecked context. A
        // null field contributes 0, and because field order matters, swapping two values generally
        // changes the hash.
        int hash = 1162904526;
        hash = -1521134295 * hash + EqualityComparer<T0>.Default.GetHashCode(subject);
        hash = -1521134295 * hash + EqualityComparer<T1>.Default.GetHashCode(conditions);
        return hash;
    }
}

/// <summary>
/// Follows the ConditionPair pattern with five fields; the type parameters leave every field type
/// to the caller.
/// </summary>
internal sealed class AuditRecord<T0, T1, T2, T3, T4>
{
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly T0 ipAddress;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly T1 succeeded;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly T2 eventType;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly T3 when;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly T4 account;

    [DebuggerHidden]
    public AuditRecord(T0 ipAddress, T1 succeeded, T2 eventType, T3 when, T4 account)
    {
        this.ipAddress = ipAddress;
        this.succeeded = succeeded;
        this.eventType = eventType;
        this.when = when;
        this.account = account;
    }

    public T0 IpAddress
    {
        get { return ipAddress; }
    }

    public T1 Succeeded
    {
        get { return succeeded; }
    }

    public T2 EventType
    {
        get { return eventType; }
    }

    public T3 When
    {
        get { return when; }
    }

    public T4 Account
    {
        get { return account; }
    }

    [DebuggerHidden]
    public override string ToString()
    {
        // Five values are each preceded by a resolved separator string and followed by the same
        // closing string ConditionPair uses.
        System.Text.StringBuilder builder = new System.Text.StringBuilder();
        builder.Append(StringResolver.GetString(2036265319));
        builder.Append(ipAddress);
        builder.Append(StringResolver.GetString(2036265333));
        builder.Append(succeeded);
        builder.Append(StringResolver.GetString(2036265349));
        builder.Append(eventType);
        builder.Append(StringResolver.GetString(2036265365));
        builder.Append(when);
        builder.Append(StringResolver.GetString(2036265381));
        builder.Append(account);
        builder.Append(StringResolver.GetString(2036266016));
        return builder.ToString();
    }

    [DebuggerHidden]
    public override bool Equals(object obj)
    {
        // Fields compare in declaration order, and the && chain stops at the first mismatch.
        AuditRecord<T0, T1, T2, T3, T4> other = obj as AuditRecord<T0, T1, T2, T3, T4>;
        return other != null &&
               EqualityComparer<T0>.Default.Equals(ipAddress, other.ipAddress) &&
               EqualityComparer<T1>.Default.Equals(succeeded, other.succeeded) &&
               EqualityComparer<T2>.Default.Equals(eventType, other.eventType) &&
               EqualityComparer<T3>.Default.Equals(when, other.when) &&
               EqualityComparer<T4>.Default.Equals(account, other.account);
    }

    [DebuggerHidden]
    public override int GetHashCode()
    {
        // Uses a different seed from ConditionPair but the same multiply-and-add step for each of
        // the five fields.
        int hash = 1458592126;
        hash = -1521134295 * hash + EqualityComparer<T0>.Default.GetHashCode(ipAddress);
        hash = -1521134295 * hash + EqualityComparer<T1>.Default.GetHashCode(succeeded);
        hash = -1521134295 * hash + EqualityComparer<T2>.Default.GetHashCode(eventType);
        hash = -1521134295 * hash + EqualityComparer<T3>.Default.GetHashCode(when);
        hash = -1521134295 * hash + EqualityComparer<T4>.Default.GetHashCode(account);
        return hash;
    }
}
