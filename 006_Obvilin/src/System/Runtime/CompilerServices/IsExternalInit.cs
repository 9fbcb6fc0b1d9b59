/*
 * Declares the type the C# compiler requires for init-only setters.
 */
namespace System.Runtime.CompilerServices
{
	public class IsExternalInit
	{
	}
}
