namespace Obvilin.ClientCommon.Core
{
	using System.Linq;

	using Obvilin.Client;

	/// <summary>
	/// Indicates the correlation verdict for an RDP connection, made from audit events and debug data.
	/// </summary>
	internal enum RDPConnectionVerdict
	{
		/// <summary>
		/// The default verdict unless ascertained otherwise.
		/// </summary>
		Unknown,

		/// <summary>
		/// Renumbering these members would change any value stored as a number.
		/// </summary>
		FailedOrCancelled,

#region Confirmed "editions"

		KnownFailed,

		PossibleSucceeded,

#endregion

	}

	/// <summary>
	/// Kinds of RDP login reported to the rest of the client.
	/// </summary>
	public enum RDPLoginEventType
	{
		KnownFailure,
		PossibleFailure,
		PossibleSuccess,
	}
}
