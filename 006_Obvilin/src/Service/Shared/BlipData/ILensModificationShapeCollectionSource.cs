/*
 * Supplies a whole new immutable list of shapes for a collection lens.
 */
using System.Collections.Immutable;
using System.Runtime.Loader;

namespace Obvilin.Service.Shared.BlipData
{
	public interface ILensModificationShapeCollectionSource<TShape>
	{
		ImmutableList<TShape> GetValue();
	}
}
