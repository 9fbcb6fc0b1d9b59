using Obvilin.Client.Core;
using System;

public static class SslMethodResolver
{
    /// <summary>
    /// b is the port, used only for InformedGuess: 25 and 587 give STARTTLS, while 465 and every
    /// other port give implicit SSL. Explicit choices pass through unchanged, and undefined enum
    /// values throw.
    /// </summary>
    public static UseSSLMethod ResolveSslMethod(this UseSSLMethod a, int b)
    {
        switch (a)
        {
            case UseSSLMethod.ExplicitSTARTTLS:
            case UseSSLMethod.ImplicitSSL:
            {
                return a;
            }
            case UseSSLMethod.InformedGuess:
            {
                if (b == 25 || b == 587)
                {
                    return UseSSLMethod.ExplicitSTARTTLS;
                }
                else // (465 or any other)
                {
                    return UseSSLMethod.ImplicitSSL;
                }
            }
            default:
            {
                throw new ArgumentOutOfRangeException("UseSSLMethod", a, null);
            }
        }
    }
}
