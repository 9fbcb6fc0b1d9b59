/// <summary>
/// Adds a typed ShapeKey property to the IBlipDataShape contract.
/// </summary>
public interface IShapeKeyed<TKey> : Obvilin.Service.Shared.IBlipDataShape
{
    TKey ShapeKey { get; }
}
