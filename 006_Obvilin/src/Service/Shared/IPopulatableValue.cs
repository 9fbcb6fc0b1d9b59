/*
 * Receives value updates; in T lets IPopulatableValue<object> serve as IPopulatableValue<string>.
 */
namespace Obvilin.Service.Shared
{
	public interface IPopulatableValue<in T>
	{
		void Update(T newValue);
	}
}
