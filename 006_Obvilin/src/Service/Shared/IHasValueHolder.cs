/*
 * Marks objects that expose an IValueHolder of named values.
 */
namespace Obvilin.Service.Shared
{
	public interface IHasValueHolder
	{
		IValueHolder ValueHolder { get; }
	}
}
