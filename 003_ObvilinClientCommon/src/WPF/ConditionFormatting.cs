/*
 * Turns an RBlockCondition into a FormattedCondition for display by trying a chain of formatters
 * until one accepts it. The chain is built once by reflection over this assembly, and each
 * formatter returns null for conditions from providers it does not handle. The two public helpers
 * build blacklist-style and detector-style results directly for callers that already know the
 * display name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using Obvilin.ClientCommon.WPF.RadarModels;

namespace Obvilin.ClientCommon.WPF
{
    internal static class ConditionFormatting
    {
        public delegate FormattedCondition ConditionFormatter(RBlockCondition blockCondition);

        /// <summary>
        /// Filled on first use by FormatCondition; LazyInitializer publishes a single array even if
        /// several threads race to build it.
        /// </summary>
        private static ConditionFormatter[] _formatterChain;
        public static FormattedCondition FormatCondition(RBlockCondition bc)
        {
            LazyInitializer.EnsureInitialized(ref _formatterChain, DiscoverFormatterChain);
            // Select is lazy, so formatters after the first non-null result are not called; if
            // none accepts the condition the result is null.
            return _formatterChain
                .Select(conditionFormatter => conditionFormatter(bc))
                .FirstOrDefault(content => content != null);
        }

        /// <summary>
        /// A blacklist provider's condition: its name and the observations; no rule, and the
        /// condition's info pairs only with detailed information.
        /// </summary>
        public static FormattedCondition FormatBlacklistCondition(RBlockCondition bc, string friendlyProviderName, bool provideDetailedInformation)
        {
            return new FormattedCondition(friendlyProviderName, bc.Observations, null, provideDetailedInformation && bc.Info != null ? bc.Info.ToArray() : null);
        }

        /// <summary>
        /// A detector's condition: its name, the observations and the triggering rule; the
        /// condition's info pairs only with detailed information.
        /// </summary>
        public static FormattedCondition FormatObservationCondition(RBlockCondition bc, string friendlyDetectorName, bool provideDetailedInformation)
        {
            return new FormattedCondition(friendlyDetectorName, bc.Observations, bc.RuleName, provideDetailedInformation && bc.Info != null ? bc.Info.ToArray() : null);
        }

        private static ConditionFormatter[] DiscoverFormatterChain()
        {
            Assembly thisAssembly = typeof (ConditionFormatting).Assembly;

            IEnumerable<Type> attributedClasses =
                thisAssembly.GetTypes().Where(t => t.GetCustomAttributes(typeof (ConditionFormatterAttribute), false).Any());

            IEnumerable<ConditionFormatter> formatters = attributedClasses
                .SelectMany(t => t.GetMethods().Where(m => m.ReturnType == typeof (FormattedCondition)), (t, m) => new {t, m})
                .Select(a => new {a.m, d = Delegate.CreateDelegate(typeof(ConditionFormatter), a.m, false) })
                .Where(a => a.d != null)
                .Select(a => (ConditionFormatter) a.d)
                ;

            return formatters.ToArray();
        }
    }
}
