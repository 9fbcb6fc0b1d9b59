/// <summary>
/// A blocking provider candidate with its name, as FirewallBlockManager lists them.
/// </summary>
internal sealed class NamedProviderEntry<T0, T1> {
    private readonly T0 value;
    private readonly T1 providerName;
    public NamedProviderEntry(T0 value, T1 name) {
        this.value = value;
        providerName = name;
    }
    public T0 GetValue() => value;
    public T1 name {
        get => providerName;
    }
}
/// <summary>
/// A blocking provider's type, name and instance.
/// </summary>
internal sealed class ProviderDescriptor<T0, T1, T2> {
    public ProviderDescriptor(T0 type, T1 name, T2 instance) {
        Type = type;
        Name = name;
        Instance = instance;
    }
    public T0 Type { get; }
    public T1 Name { get; }
    public T2 Instance { get; }
}
