using System;
using System.Collections.Generic;
using System.Linq;

internal static class SettingsPairBuilder
{
    public static SettingsPair Build(IProvider2 provider) => new SettingsPair(provider.GetEntries());
}

internal static class SettingsValidator
{
    /// <summary>
    /// Every value is reported by its key name, so a name may stand only once across all kinds.
    /// </summary>
    public static void Validate(SettingsPair pair)
    {
        var view = pair.GetStrictView();
        var names = view.GetEnumMetrics().Keys
            .Concat(view.GetBooleanMetrics().Keys)
            .Concat(view.GetLongMetrics().Keys)
            .Concat(view.GetTextMetrics().Keys)
            .Select(key => key.GetName());
        var seen = new HashSet<string>();
        foreach (var name in names)
        {
            if (!seen.Add(name))
            {
                throw new InvalidOperationException("Duplicate setting name " + name);
            }
        }
    }
}
