/// <summary>
/// Marks a message that carries key material.
/// </summary>
public interface IMarker
{
}
