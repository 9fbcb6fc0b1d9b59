/*
 * Attribute for a class that stores, as a string, the name of a lock field tied to that class's
 * database accessors.
 */
namespace Obvilin.Core.Common.LocalDatabase;

[AttributeUsage(AttributeTargets.Class, Inherited = false, AllowMultiple = false)]
internal sealed class DatabaseAccessorsMustUseLockAttribute : Attribute
{
    public DatabaseAccessorsMustUseLockAttribute(string lockField)
    {
        LockField = lockField;
    }

    public string LockField { get; }
}
