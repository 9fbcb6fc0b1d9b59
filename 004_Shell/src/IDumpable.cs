/*
 * Contract for objects that write themselves into a shared StringBuilder with context.
 */
using System.Text;

public interface IDumpable
{
    void Dump(StringBuilder builder, DumpContext context);
}
