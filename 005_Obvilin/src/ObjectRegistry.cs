using System.Collections.Generic;

/// <summary>
/// Every tracked value registers itself here when it is created, so a settings snapshot can read
/// them all.
/// </summary>
internal static class ObjectRegistry
{
    private static readonly List<IBaseQueryable> entries = new List<IBaseQueryable>();

    public static void Register(IBaseQueryable entry)
    {
        lock (entries)
        {
            entries.Add(entry);
        }
    }

    public static IReadOnlyList<IBaseQueryable> GetAll()
    {
        lock (entries)
        {
            return entries.ToArray();
        }
    }
}
