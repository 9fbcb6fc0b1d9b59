namespace Obvilin.ClientCommon.Core
{
	using System;

	/// <summary>
	/// Represents the data shared by SQL Server login failure events.
	/// </summary>
    public interface ISQLFailureEvent
	{
		/// <summary>
		/// Addresses are kept as text, as read from the event.
		/// </summary>
		long ID { get; }
		DateTime TimeCreated { get; }
		string TargetUserName { get; }
		string IPAddress { get; }
        string EventSourceVersion { get; }
	}
}
