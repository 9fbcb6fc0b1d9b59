namespace Obvilin.Service.Shared
{
	/// <summary>
	/// Marks a data shape: a value type of the BlipData tree made of named properties.
	/// </summary>
	public interface IBlipDataShape
	{
	}
}
