using MessagePack;
using Murmur;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using Obvilin.Service.Shared;

public abstract class Rule
{
    public abstract bool Matches(IObservationView daemon);

    public abstract ConditionComponentMsgPack ToNode();

    /// <summary>
    /// Rebuilds a rule tree from its stored node form; list nodes recurse so nesting depth follows
    /// the stored tree.
    /// </summary>
    internal static Rule FromNode(ConditionComponentMsgPack config, ConditionConverter selfContext)
    {
        switch (config)
        {
            case ProofChain aggregateFilterConfig:
                return new CompositeCondition(
                    (FilterMode)aggregateFilterConfig.Header,
                    aggregateFilterConfig.Items.Select(f => FromNode(f, selfContext)).ToArray());

            case ServiceConfigRecord filterConfig:
                IFilterSource source;
                var kind = filterConfig.DisplayName;
                var path = filterConfig.ServiceUrl;
                // Without a path, the kind must name one of the built-in sources; with a path,
                // resolution goes through selfContext.
                if (path is null)
                {
                    if (kind == StringTable.GetPropertyName(-1584582064))
                        source = DefaultCalendar.GetSourceA();
                    else if (kind == StringTable.GetPropertyName(-1584582111))
                        source = DefaultCalendar.GetSourceB();
                    else if (kind == StringTable.GetPropertyName(-1584582078))
                        source = DefaultCalendar.GetSourceD();
                    else if (kind == StringTable.GetPropertyName(-1584646019))
                        source = DefaultCalendar.GetSourceC();
                    else if (kind == StringTable.GetPropertyName(-1584646066))
                        source = DefaultCalendar.GetSourceE();
                    else
                        source = null;
                }
                else
                {
                    source = selfContext.ResolveSource(path, kind);
                }
                // Unknown kinds or unresolved paths end here with an ArgumentException instead of
                // building a rule with no source.
                if (source is null)
                {
                    throw new ArgumentException($"'{kind}' cannot be interpreted as a filter source. Argument: {nameof(filterConfig.ServiceUrl)} = {path}");
                }
                // Each value type maps to its own EvaluationRequest overload; an unknown value
                // type throws ArgumentOutOfRangeException.
                switch (filterConfig.Schedule)
                {
                    case TimestampMessage timeConfig:
                        return new EvaluationRequest(source, (ComparisonOperator)filterConfig.Settings, timeConfig.Value, (FilterFlags)filterConfig.Policy,
                            filterConfig.Metadata is TextSetting2 timeCase ? new ContextTag(timeCase.Text) : null);
                    case LongListPayload longConfig:
                        return new EvaluationRequest(
                            source,
                            new AccountItem(new ValueSet(longConfig.Values.ToImmutableHashSet())),
                            (ComparisonOperator)filterConfig.Settings,
                            (FilterFlags)filterConfig.Policy,
                            (CallerContext)(filterConfig.Metadata is TextSetting2 longCase ? new ContextTag(longCase.Text) : null));
                    case BoolLiteral flagConfig:
                        return new EvaluationRequest(source, (ComparisonOperator)filterConfig.Settings, flagConfig.Value, (FilterFlags)filterConfig.Policy);
                    case LongValue idConfig:
                        return new EvaluationRequest(source, (ComparisonOperator)filterConfig.Settings, idConfig.Value, (FilterFlags)filterConfig.Policy);
                    case CountryCodeList stringConfig:
                        // TypeSpecific1 switches string matching to ignore case; this also decides
                        // which duplicates the set merges, e.g. "Admin" and "admin" become one
                        // entry.
                        var comparer = StringComparer.InvariantCulture;
                        if (((FilterFlags)filterConfig.Policy).HasFlag(FilterFlags.TypeSpecific1))
                        {
                            comparer = StringComparer.InvariantCultureIgnoreCase;
                        }
                        return new EvaluationRequest(
                            source,
                            new AccountItem(new StringValueSet(stringConfig.Value.ToImmutableHashSet(comparer))),
                            (ComparisonOperator)filterConfig.Settings,
                            (FilterFlags)filterConfig.Policy);
                    case RuleValue contentConfig:
                        return new EvaluationRequest(source, (ComparisonOperator)filterConfig.Settings, contentConfig.Value, (FilterFlags)filterConfig.Policy);
                    default:
                        throw new ArgumentOutOfRangeException();
                }

            case EmptyCondition daemonFilterConfig:
                return new StringMatchFilter(daemonFilterConfig.Name);

            default: throw new ArgumentOutOfRangeException(nameof(config));
        }
    }

    /// <summary>
    /// Compute Murmur32 hash code for the filter chain.
    /// </summary>
    public int ComputeMurmurHash(byte[] otherData)
    {
        var bytes = MessagePackSerializer.Serialize(ToNode());
        // Empty otherData skips the copy and hashes the serialized bytes alone; null otherData
        // throws.
        var bytesWithData = otherData.Length > 0 ?
            bytes.Concat(otherData).ToArray() :
            bytes;

        // The seed is part of the hash; changing it changes every stored hash value.
        var murmur = MurmurHash.Create32(2184660627 - 1u);

        var result = murmur.ComputeHash(bytesWithData);

        // Reads the first four bytes of the 32-bit hash as an int in machine byte order.
        return BitConverter.ToInt32(result);
    }

    public static Rule AnyOf(Rule[] filters) => new CompositeCondition(FilterMode.Any, filters);

    public static Rule AnyOf(IEnumerable<Rule> filters) => new CompositeCondition(FilterMode.Any, filters);

    public static Rule AllOf(Rule[] filters) => new CompositeCondition(FilterMode.All, filters);

    public static Rule AllOf(IEnumerable<Rule> filters) => new CompositeCondition(FilterMode.All, filters);

    public static Rule NoneOf(Rule[] filters) => new CompositeCondition(FilterMode.None, filters);

    public static Rule NoneOf(IEnumerable<Rule> filters) => new CompositeCondition(FilterMode.None, filters);

    public static Rule FromText(string sessionUuid) => new StringMatchFilter(sessionUuid);

    public ConditionComponentMsgPack ToUnion() => ToNode();
}
