using Obvilin.Service.Shared;

namespace Obvilin.BlipData.Common
{
	/// <summary>
	/// The names the service part's shapes give to the shape foundation, joined to it: a shape is an
	/// IBlipDataShape, a keyed shape an IBlipDataKeyShape.
	/// </summary>
	public abstract class ShapeBase : IBlipDataShape
	{
	}

	public interface IShape<TShape, TKey> : IBlipDataKeyShape<TShape, TKey>
	{
	}

	public interface IKeyed<TKey> : IBlipDataKeyShape<TKey>
	{
	}

	public interface INamedShape
	{
	}
}
