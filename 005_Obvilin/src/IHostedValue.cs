/// <summary>
/// A value the service owns and publishes.
/// </summary>
public interface IHostedValue<T>
{
    void Update(T value);
}
