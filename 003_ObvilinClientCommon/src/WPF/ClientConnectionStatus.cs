namespace Obvilin.ClientCommon.WPF
{
	/// <summary>
	/// A client connection status; indicates the presence of an established client connection.
	/// </summary>
	public enum ClientConnectionStatus
	{
		/// <summary>
		/// Connected to provider/server.
		/// </summary>
		Connected,

		/// <summary>
		/// Disconnected from provider/server.
		/// </summary>
		Disconnected,

		/// <summary>
		/// The connection is in an error state.
		/// </summary>
		Error,
	}
}
