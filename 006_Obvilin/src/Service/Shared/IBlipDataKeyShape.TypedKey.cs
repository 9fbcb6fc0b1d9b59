namespace Obvilin.Service.Shared
{
	/// <summary>
	/// Non-generic marker of a shape that carries its own key.
	/// </summary>
	public interface IBlipDataKeyShape
	{
	}

	/// <summary>
	/// A shape kept in a keyed collection; the key comes from the shape itself.
	/// </summary>
	public interface IBlipDataKeyShape<TShape, TKey> : IBlipDataShape
	{
		TKey ShapeKey { get; }
	}
}
