/*
 * Exposes alternative RSA instances as a read-only list.
 */
using System.Collections.Generic;
using System.Security.Cryptography;

namespace Obvilin.RelayCommunicationCommon
{
	public interface IRSAAlternatives
	{
		IReadOnlyList<RSA> Alternatives { get; }
	}
}
