namespace Obvilin.Service.Shared
{
	/// <summary>
	/// A current value that its owner can update.
	/// </summary>
	public interface IMutableCurrentValue<T> : ICurrentValue<T>
	{
		void Update(T value);
	}
}
