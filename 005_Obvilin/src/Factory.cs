using System.Collections.Generic;

/// <summary>
/// Supplies the registered tracked values.
/// </summary>
internal sealed class Factory : IProvider2
{
    private static readonly Factory shared = new Factory();

    public static IProvider2 GetShared() => shared;

    public IReadOnlyList<IBaseQueryable> GetEntries() => ObjectRegistry.GetAll();
}

public interface IProvider2
{
    IReadOnlyList<IBaseQueryable> GetEntries();
}
