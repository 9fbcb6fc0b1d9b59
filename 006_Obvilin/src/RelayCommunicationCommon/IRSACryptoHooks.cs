/*
 * A hook that turns an RSA instance into its public key bytes.
 */
using System.Security.Cryptography;

namespace Obvilin.RelayCommunicationCommon
{
	internal interface IRSACryptoHooks
	{
		byte[] GetPublicKey(RSA rsa);
	}
}
