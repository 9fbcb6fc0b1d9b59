public sealed class DefaultFactory {
	public DefaultFactory() {
	}

	/// <summary>
	/// Every call goes to Factory.GetShared, so whether the provider is new or shared is decided there.
	/// </summary>
	public IProvider2 CreateDefault() => Factory.GetShared();
}
