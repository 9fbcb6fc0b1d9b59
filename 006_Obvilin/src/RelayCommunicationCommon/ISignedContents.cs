/*
 * Expose the public key bytes tied to signed contents.
 */
namespace Obvilin.RelayCommunicationCommon
{
	public interface ISignedContents
	{
		byte[] PublicKeyForSignature { get; }
	}

	public interface ISignedContentsNodeSignature
	{
		byte[] PublicNodeKeyForSignature { get; }
	}
}
