/*
 * Supplies a new byte array for a bytes property lens.
 */
namespace Obvilin.Service.Shared.BlipData
{
	public interface ILensModificationBytesSource
	{
		byte[] GetValue();
	}
}
