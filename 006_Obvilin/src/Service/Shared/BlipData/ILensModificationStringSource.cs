/*
 * Supplies a new string value for a string property lens.
 */
namespace Obvilin.Service.Shared.BlipData
{
	public interface ILensModificationStringSource
	{
		string GetValue();
	}
}
