/*
 * Base for converters between a concrete rule of type TRule and its IRuleModel setting for one
 * detector type. The helpers store sequences as compact JSON string arrays and read them back,
 * with a caller-supplied parser for typed values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Obvilin.ClientCommon.WPF
{
    internal abstract class RuleConverter<TRule>
    {
        public abstract TRule GetConcreteRule(IRuleModel ruleModel);
        public abstract IRuleModel GetRuleSetting(TRule concreteRuleMatching);
        public abstract string DetectorType { get; }

        protected static string SequenceToString(IEnumerable<string> seq)
        {
            // A null sequence gives an empty string and null items become JSON null, so a and null
            // give ["a",null].
            return seq == null ? string.Empty : (new JArray(seq.Select(a => a == null ? new JValue((object) null) : JValue.CreateString(a)))).ToString(Formatting.None);
        }

        protected static IEnumerable<string> SequenceFromString(string str)
        {
            return string.IsNullOrWhiteSpace(str)
                ? Enumerable.Empty<string>()
                : JArray.Parse(str).OfType<JValue>().Where(jv => jv.Type == JTokenType.String).Select(jv => jv.Value as string).Where(s => s != null).ToArray();
        }

        protected static string TSequenceToString<T>(IEnumerable<T> seq)
        {
            return SequenceToString(seq == null ? null : seq.Select(t => t.ToString()));
        }

        protected static IEnumerable<T> TSequenceFromString<T>(string str, Func<string, Tuple<bool, T>> parse)
        {
            IEnumerable<string> parsed = SequenceFromString(str);

            // Items the parser rejects are dropped, so ["1","x"] with an integer parser yields
            // only 1.
            return parsed.Select(s => new {s, p = parse(s)}).Where(a => a.p.Item1).Select(a => a.p.Item2).ToArray();
        }
    }
}
