using System.Text;

/// <summary>
/// An object that writes its own text into a dump.
/// </summary>
public interface IDumpable
{
    void Dump(StringBuilder builder);
}
