/// <summary>
/// The state of one dump as the objects being dumped see it.
/// </summary>
public abstract class DumpContext
{
    private string currentPropName;

    public abstract void Dump(object obj, string field = null);

    public void AppendValue(object obj, string field) => Dump(obj, field);

    public void SetCurrentPropName(string purpose, string name) => currentPropName = name;

    public string GetCurrentPropName(string purpose) => currentPropName;
}
