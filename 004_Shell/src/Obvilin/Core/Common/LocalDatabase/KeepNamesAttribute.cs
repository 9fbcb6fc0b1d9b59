/*
 * Empty marker attribute, not inherited, for a class or struct.
 */
namespace Obvilin.Core.Common.LocalDatabase;

[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct, Inherited = false, AllowMultiple = false)]
internal sealed class KeepNamesAttribute : Attribute
{
}
