using System.Net.Sockets;
using System.Runtime.CompilerServices;

namespace Obvilin.Service.Shared
{
	/// <summary>The SMTP TLS connection mode</summary>
	public enum SMTPTLSMode : byte
	{
		/// <summary>
		/// Stored as a byte, so the order of members fixes their stored values.
		/// </summary>
		NoTLS,
		ImplicitTLS,
		StartTLS,
	}
}
