/// <summary>
/// The name a tracked value is reported under. Two keys with the same name are the same key.
/// </summary>
public abstract class EntryKey
{
    private readonly string name;

    protected EntryKey(string name)
    {
        this.name = name;
    }

    public string GetName() => name;

    public string GetKeyName() => name;

    public override bool Equals(object obj) => obj is EntryKey other && other.name == name;

    public override int GetHashCode() => name.GetHashCode();

    public override string ToString() => name;
}
