/*
 * Declares a loader that fetches current values or keyed collections by string key, and a provider
 * that returns such a loader.
 */
using Obvilin.Service.Shared;
public interface IBlipCollectionLoader
{
    ICurrentValue<T> Load<T>(string key);
    Obvilin.Service.Shared.BlipData.BlipClientKeyedCollection<TShape, TKey> LoadKeyed<TShape, TKey>(string key) where TShape : IBlipDataKeyShape<TShape, TKey>;
}

public interface ICollectionProvider
{
    IBlipCollectionLoader GetCollectionLoader();
}
