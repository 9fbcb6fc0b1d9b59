using System.Collections.Generic;

/// <summary>
/// One source of bindables that ComponentRegistry.BuildFromSources gathers into the registry.
/// </summary>
public abstract class ServiceSource
{
    public abstract IEnumerable<IBindable> GetBindables();
}
