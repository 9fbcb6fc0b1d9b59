using System;
using System.Collections.Immutable;
using System.Net;
using Obvilin.Service.Shared;

/// <summary>
/// The kind of value an observation field holds.
/// </summary>
public enum ValueKind
{
    Boolean,
    Long,
    String,
    TimestampUTC
}

/// <summary>
/// A field a condition reads from an observation: one of the built-in fields, or a field a
/// detector adds.
/// </summary>
public interface IFilterSource
{
    string GetName();
}

/// <summary>
/// An observation as conditions see it.
/// </summary>
public interface IObservationView
{
    string GetSiteName();

    string GetName() => GetSiteName();

    string GetLabel();

    IPAddress GetClientAddress();

    DateTime GetObservedAtUtc();

    bool IsActive();

    AccountItem ResolveValue(IFilterSource source);
}

/// <summary>
/// A set of numbers a condition value can hold.
/// </summary>
public sealed class ValueSet
{
    private readonly ImmutableHashSet<long> values;

    public ValueSet(ImmutableHashSet<long> values)
    {
        this.values = values;
    }

    public ImmutableHashSet<long> GetValues() => values;

    public override string ToString() => "{" + string.Join(", ", values) + "}";
}

/// <summary>
/// A set of texts a condition value can hold; the set's comparer decides how texts match.
/// </summary>
public sealed class StringValueSet
{
    private readonly ImmutableHashSet<string> values;

    public StringValueSet(ImmutableHashSet<string> values)
    {
        this.values = values;
    }

    public ImmutableHashSet<string> GetValues() => values;

    public override string ToString() => "{" + string.Join(", ", values) + "}";
}

/// <summary>
/// One value of a condition: a field value read from an observation (each of which may be
/// missing), or a set of numbers or texts to compare with. The name says where it came from.
/// </summary>
public readonly struct AccountItem
{
    private readonly string name;
    private readonly ValueKind kind;
    private readonly bool? boolValue;
    private readonly long? longValue;
    private readonly string stringValue;
    private readonly DateTime? timeValue;
    private readonly ValueSet longSet;
    private readonly StringValueSet stringSet;

    public AccountItem(string name, bool? value) : this()
    {
        this.name = name;
        kind = ValueKind.Boolean;
        boolValue = value;
    }

    public AccountItem(string name, long? value) : this()
    {
        this.name = name;
        kind = ValueKind.Long;
        longValue = value;
    }

    public AccountItem(string name, string value) : this()
    {
        this.name = name;
        kind = ValueKind.String;
        stringValue = value;
    }

    public AccountItem(string name, DateTime? value) : this()
    {
        this.name = name;
        kind = ValueKind.TimestampUTC;
        timeValue = value;
    }

    public AccountItem(ValueSet values) : this()
    {
        kind = ValueKind.Long;
        longSet = values;
    }

    public AccountItem(StringValueSet values) : this()
    {
        kind = ValueKind.String;
        stringSet = values;
    }

    public ValueKind GetKind() => kind;

    public bool? GetBool() => boolValue;

    public long? GetLong() => longValue;

    public string GetString() => stringValue;

    public DateTime? GetTime() => timeValue;

    public ValueSet GetLongSet() => longSet;

    public StringValueSet GetStringSet() => stringSet;

    /// <summary>
    /// The time this value holds, or the default time when it holds none.
    /// </summary>
    public DateTime GetTimeOrDefault() => timeValue ?? default;

    public override string ToString()
    {
        object value = longSet ?? stringSet ?? (object)boolValue ?? longValue ?? (object)stringValue ?? timeValue;
        return value?.ToString() ?? "null";
    }
}

/// <summary>
/// A detector field a condition can read, named by the field's name.
/// </summary>
public abstract class CursorBase : IFilterSource
{
    private readonly string name;
    private readonly NamePair names;
    private readonly ValueKind valueKind;
    private readonly GenericKind genericKind;

    protected CursorBase(string name, NamePair names, ValueKind valueKind, GenericKind genericKind)
    {
        this.name = name;
        this.names = names;
        this.valueKind = valueKind;
        this.genericKind = genericKind;
    }

    public string GetName() => name;

    public NamePair GetNames() => names;

    public ValueKind GetValueKind() => valueKind;
}

public interface IBoolDefinition : IFilterSource
{
}

public interface ILongDefinition : IFilterSource
{
}

public interface IStringDefinition : IFilterSource
{
}

public interface ITimestampDefinition : IFilterSource
{
}

/// <summary>
/// The built-in fields every observation has: when it was observed, the client address, the
/// account name, whether the logon succeeded, and the detector that observed it.
/// </summary>
public sealed class DefaultCalendar : IFilterSource
{
    private static readonly DefaultCalendar observedAt = new DefaultCalendar(StringTable.GetPropertyName(-1584582064), "observed at", view => new AccountItem(null, (DateTime?)view.GetObservedAtUtc()));
    private static readonly DefaultCalendar clientAddress = new DefaultCalendar(StringTable.GetPropertyName(-1584582111), "client address", view => new AccountItem(null, view.GetClientAddress()?.ToString()));
    private static readonly DefaultCalendar accountName = new DefaultCalendar(StringTable.GetPropertyName(-1584646019), "account name", view => new AccountItem(null, view.GetLabel()));
    private static readonly DefaultCalendar success = new DefaultCalendar(StringTable.GetPropertyName(-1584582078), "success", view => new AccountItem(null, (bool?)view.IsActive()));
    private static readonly DefaultCalendar detector = new DefaultCalendar(StringTable.GetPropertyName(-1584646066), "detector", view => new AccountItem(null, view.GetSiteName()));

    private readonly string name;
    private readonly string description;
    private readonly Func<IObservationView, AccountItem> evaluate;

    private DefaultCalendar(string name, string description, Func<IObservationView, AccountItem> evaluate)
    {
        this.name = name;
        this.description = description;
        this.evaluate = evaluate;
    }

    public static DefaultCalendar GetSourceA() => observedAt;

    public static DefaultCalendar GetSourceB() => clientAddress;

    public static DefaultCalendar GetSourceC() => accountName;

    public static DefaultCalendar GetSourceD() => success;

    public static DefaultCalendar GetSourceE() => detector;

    public static DefaultCalendar GetFirstEntry() => observedAt;

    public static DefaultCalendar GetSecondEntry() => clientAddress;

    public static DefaultCalendar GetThirdEntry() => accountName;

    public static DefaultCalendar GetFourthEntry() => success;

    public static DefaultCalendar GetFifthEntry() => detector;

    public static DefaultCalendar GetDefault() => observedAt;

    public static DefaultCalendar GetObservedAt() => observedAt;

    public string GetName() => name;

    public string Describe() => description;

    public AccountItem Evaluate(IObservationView view) => evaluate(view);
}

/// <summary>
/// A condition on one field: the field's value, read from the observation, compared with a value.
/// </summary>
public sealed class EvaluationRequest : Rule
{
    private readonly IFilterSource source;
    private readonly AccountItem target;
    private readonly ComparisonOperator comparison;
    private readonly FilterFlags flags;
    private readonly CallerContext caller;

    public EvaluationRequest(IFilterSource source, AccountItem target, ComparisonOperator comparison, FilterFlags flags, CallerContext caller = null)
    {
        this.source = source;
        this.target = target;
        this.comparison = comparison;
        this.flags = flags;
        this.caller = caller;
    }

    public EvaluationRequest(IFilterSource source, ComparisonOperator comparison, DateTime timestamp, FilterFlags flags, CallerContext caller)
        : this(source, new AccountItem(null, (DateTime?)timestamp), comparison, flags, caller)
    {
    }

    public EvaluationRequest(IFilterSource source, ComparisonOperator comparison, bool flag, FilterFlags flags)
        : this(source, new AccountItem(null, (bool?)flag), comparison, flags)
    {
    }

    public EvaluationRequest(IFilterSource source, ComparisonOperator comparison, long key, FilterFlags flags)
        : this(source, new AccountItem(null, (long?)key), comparison, flags)
    {
    }

    public EvaluationRequest(IFilterSource source, ComparisonOperator comparison, string content, FilterFlags flags)
        : this(source, new AccountItem(null, content), comparison, flags)
    {
    }

    public override bool Matches(IObservationView daemon)
    {
        return RuleEvaluator.Evaluate(daemon.ResolveValue(source), comparison, target, source, flags, caller);
    }

    public override ConditionComponentMsgPack ToNode()
    {
        UnionBase value;
        if (target.GetLongSet() != null)
            value = new LongListPayload(target.GetLongSet().GetValues().ToImmutableArray());
        else if (target.GetStringSet() != null)
            value = new CountryCodeList(target.GetStringSet().GetValues().ToImmutableArray());
        else if (target.GetKind() == ValueKind.Boolean)
            value = new BoolLiteral(target.GetBool() ?? false);
        else if (target.GetKind() == ValueKind.Long)
            value = new LongValue(target.GetLong() ?? 0L);
        else if (target.GetKind() == ValueKind.TimestampUTC)
            value = new TimestampMessage(target.GetTime() ?? default);
        else
            value = new RuleValue(target.GetString());
        // Built-in fields are named by their kind alone; detector fields by their path.
        return source is DefaultCalendar
            ? new ServiceConfigRecord(source.GetName(), null, (CombineMode)comparison, value, (ConditionComponentFieldOperatorFlags)flags, caller?.ToNode())
            : new ServiceConfigRecord((source as CursorBase)?.GetValueKind().ToString(), source.GetName(), (CombineMode)comparison, value, (ConditionComponentFieldOperatorFlags)flags, caller?.ToNode());
    }

    public override string ToString() => source.GetName() + " " + comparison + " " + target;
}

/// <summary>
/// Compares the value read from an observation with the value of a condition. Invert negates
/// the result. For texts, TypeSpecific1 ignores case and TypeSpecific2 trims white space; for
/// times, TypeSpecific1 compares the time of day only and TypeSpecific2 the date only, and when
/// matched against a set of numbers TypeSpecific1 takes the day of the week and TypeSpecific2
/// the month. A time context converts times into its time zone first.
/// </summary>
internal static class RuleEvaluator
{
    public static bool Evaluate(AccountItem current, ComparisonOperator comparison, AccountItem target, IFilterSource source, FilterFlags flags, CallerContext caller)
    {
        bool result = Compare(current, comparison, target, flags, caller);
        return flags.HasFlag(FilterFlags.Invert) ? !result : result;
    }

    private static bool Compare(AccountItem current, ComparisonOperator comparison, AccountItem target, FilterFlags flags, CallerContext caller)
    {
        switch (current.GetKind())
        {
            case ValueKind.Boolean:
                return current.GetBool().HasValue && comparison == ComparisonOperator.Equals && current.GetBool() == target.GetBool();
            case ValueKind.Long:
                if (!current.GetLong().HasValue)
                    return false;
                if (comparison == ComparisonOperator.MultiIsOneOf)
                    return target.GetLongSet() != null && target.GetLongSet().GetValues().Contains(current.GetLong().Value);
                return target.GetLong().HasValue && Order(current.GetLong().Value.CompareTo(target.GetLong().Value), comparison);
            case ValueKind.String:
                return CompareText(current.GetString(), comparison, target, flags);
            default:
                if (!current.GetTime().HasValue)
                    return false;
                DateTime time = InZone(current.GetTime().Value, caller);
                if (comparison == ComparisonOperator.MultiIsOneOf)
                {
                    long part = flags.HasFlag(FilterFlags.TypeSpecific2) ? time.Month : (long)time.DayOfWeek;
                    return target.GetLongSet() != null && target.GetLongSet().GetValues().Contains(part);
                }
                if (!target.GetTime().HasValue)
                    return false;
                DateTime other = target.GetTime().Value;
                if (flags.HasFlag(FilterFlags.TypeSpecific1))
                    return Order(time.TimeOfDay.CompareTo(other.TimeOfDay), comparison);
                if (flags.HasFlag(FilterFlags.TypeSpecific2))
                    return Order(time.Date.CompareTo(other.Date), comparison);
                return Order(time.CompareTo(other), comparison);
        }
    }

    private static bool CompareText(string text, ComparisonOperator comparison, AccountItem target, FilterFlags flags)
    {
        if (text == null)
            return false;
        var how = flags.HasFlag(FilterFlags.TypeSpecific1) ? StringComparison.InvariantCultureIgnoreCase : StringComparison.InvariantCulture;
        if (flags.HasFlag(FilterFlags.TypeSpecific2))
            text = text.Trim();
        if (comparison == ComparisonOperator.MultiIsOneOf)
            return target.GetStringSet() != null && target.GetStringSet().GetValues().Contains(text);
        string other = target.GetString();
        if (other == null)
            return false;
        switch (comparison)
        {
            case ComparisonOperator.Equals:
                return string.Equals(text, other, how);
            case ComparisonOperator.StringContains:
                return text.IndexOf(other, how) >= 0;
            case ComparisonOperator.StringStartsWith:
                return text.StartsWith(other, how);
            case ComparisonOperator.StringEndsWith:
                return text.EndsWith(other, how);
            case ComparisonOperator.StringIPAddressContainedRange:
                var range = Obvilin.Common.IPRange.ParseOrNull(other);
                return range != null && IPAddress.TryParse(text, out var address) && range.ContainsAddress(address);
            default:
                return Order(string.Compare(text, other, how), comparison);
        }
    }

    private static bool Order(int order, ComparisonOperator comparison)
    {
        switch (comparison)
        {
            case ComparisonOperator.Equals:
                return order == 0;
            case ComparisonOperator.GreaterThan:
                return order > 0;
            case ComparisonOperator.GreaterThanOrEquals:
                return order >= 0;
            case ComparisonOperator.LessThan:
                return order < 0;
            case ComparisonOperator.LessThanOrEquals:
                return order <= 0;
            default:
                return false;
        }
    }

    private static DateTime InZone(DateTime utc, CallerContext caller)
    {
        return caller is ContextTag tag ? TimeZoneInfo.ConvertTimeFromUtc(DateTime.SpecifyKind(utc, DateTimeKind.Utc), tag.GetTimeZone()) : utc;
    }
}
