/*
 * Resets every property of a blip data group and, recursively, of all its subgroups, sharing one
 * ResetPropertyDispatcher across the whole tree.
 */
using Obvilin.Service.Shared.BlipData;

public static class BlipDataResetExtensions
{
    public static void ResetProperties(this IBlipDataGroup source)
    {
        var dispatcher = new ResetPropertyDispatcher();

        ResetProperties(source, dispatcher);
    }

    /// <summary>
    /// Depth first: a group's own properties are reset before its subgroups are entered.
    /// </summary>
    private static void ResetProperties(IBlipDataGroup source, ResetPropertyDispatcher dispatcher)
    {
        source.VisitorDispatcher.VisitProperties(source, dispatcher, null);

        foreach (var (subGroup, _) in source.VisitorDispatcher.EnumerateSubGroups(source))
        {
            ResetProperties(subGroup, dispatcher);
        }
    }
}
