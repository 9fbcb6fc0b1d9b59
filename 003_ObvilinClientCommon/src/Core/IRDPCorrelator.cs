namespace Obvilin.ClientCommon.Core
{
	using Obvilin.Client;

	/// <summary>
	/// Concerned with correlating (matching) audit events and debug data.
	/// </summary>
	internal interface IRDPCorrelator
	{
		/// <summary>
		/// The token is what stops the correlation work started here.
		/// </summary>
		void Start(System.Threading.CancellationToken token);

		void AddEvent(AuditEvent2008 auditEvent2008);
	}
}
