/*
 * Supplies a new shape value for a single-shape property lens.
 */
namespace Obvilin.Service.Shared.BlipData
{
	public interface ILensModificationShapeSource<TShape>
	{
		TShape GetValue();
	}
}
