using System.Text;

/// <summary>
/// An object that writes itself into a dump, using the context for nested values.
/// </summary>
public interface IContextDumpable
{
    void Dump(StringBuilder builder, DumpContext context);
}
