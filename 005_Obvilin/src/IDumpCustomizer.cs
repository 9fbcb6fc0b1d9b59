using System.Text;

/// <summary>
/// An object that decides, property by property, how a dump shows it.
/// </summary>
public interface IDumpCustomizer
{
    PropertyDumpMode ShouldDumpPropertyOfObject(string propertyName, DumpContext context);

    void DoCustomDumpPropertyOfObject(StringBuilder builder, string propertyName, DumpContext context);
}

/// <summary>
/// How a dump treats one property.
/// </summary>
public enum PropertyDumpMode
{
    Normal,
    Exclude,
    Custom
}
