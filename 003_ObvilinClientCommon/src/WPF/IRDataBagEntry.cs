namespace Obvilin.ClientCommon.WPF
{
	/// <summary>
	/// A USER-INTERFACE COMPONENT to represent a RData Bag entry.
	/// </summary>
	public interface IRDataBagEntry<TValue>
	{
		/// <summary>
		/// Settable so the interface can edit the entry in place.
		/// </summary>
		TValue Value { get; set; }

	}
}
