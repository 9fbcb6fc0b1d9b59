/*
 * Adds a typed ShapeKey to the non-generic IBlipDataKeyShape.
 */
namespace Obvilin.Service.Shared
{
	public interface IBlipDataKeyShape<TKey> : IBlipDataKeyShape
	{
		TKey ShapeKey { get; }
	}
}
