/*
 * Turns an SSL choice into an explicit one, deciding the InformedGuess case from the port and
 * passing explicit choices through unchanged.
 */
using System;

namespace Obvilin.Client.Core
{
	public static class UseSSLMethodExtensions
	{
		public static UseSSLMethod ToExplicitSSLMethod(this UseSSLMethod method, int port)
		{
			switch(method)
			{
				case UseSSLMethod.ExplicitSTARTTLS:
				case UseSSLMethod.ImplicitSSL:
					return method;

				case UseSSLMethod.InformedGuess:
					// For example, port 587 gives ExplicitSTARTTLS, while 465 or any other port
					// gives ImplicitSSL.
					if(port == 25 || port == 587)
					{
						return UseSSLMethod.ExplicitSTARTTLS;
					}
					
					return UseSSLMethod.ImplicitSSL;

				default:
					throw new ArgumentOutOfRangeException(nameof(method), method, null);
			}
		}
	}
}
