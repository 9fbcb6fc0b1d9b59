using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Obvilin.Service.Shared.BlipData
{
    /// <summary>
    /// Builds the vocabulary of a group tree: every property name of its groups and of the shapes
    /// they hold, once each, in tree order.
    /// </summary>
    public static class VocabularyCalculator
    {
        public static IReadOnlyList<string> CalculateVocabulary(IHasGroupPath root)
        {
            var names = new List<string>();
            Collect(root, names);
            // The vocabulary context matches names case-insensitively.
            return names.Distinct(StringComparer.OrdinalIgnoreCase).ToArray();
        }

        private static void Collect(IHasGroupPath group, List<string> names)
        {
            names.AddRange(group.EnumerateProperties());
            foreach (var shapeType in group.EnumerateRelatedShapes())
            {
                var subItems = shapeType.GetMethod("EnumerateSubItems", BindingFlags.NonPublic | BindingFlags.Static);
                if (subItems != null)
                {
                    names.AddRange((IEnumerable<string>)subItems.Invoke(null, null)!);
                }
            }
            foreach (var subGroup in group.EnumerateSubGroups())
            {
                Collect(subGroup, names);
            }
        }
    }
}
