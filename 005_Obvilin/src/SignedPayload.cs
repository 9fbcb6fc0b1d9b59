/*
 * Wraps a MessagePack-serialized value with an RSA signature over those exact bytes, using SHA-384
 * and PSS padding. One constructor serializes and signs, the other rebuilds from the stored bytes.
 * VerifyAndDeserialize returns the value only when the signature checks and the key encodes to the
 * expected bytes.
 */
using System.Security.Cryptography;
using MessagePack;

[MessagePackObject]
public sealed class SignedPayload<T>
	where T : class
{
	[SerializationConstructor]
	public SignedPayload(byte[] whoDisclosed, byte[] whoDisclosedSign)
	{
		this.Payload = whoDisclosed;
		this.Signature = whoDisclosedSign;
	}

	public SignedPayload(T value, RSA publicKeyOfSign)
	{
		var whoDisclosed = MessagePackSerializer.Serialize(value);
		// SignData needs the private part of the RSA key.
		var whoDisclosedSign = publicKeyOfSign.SignData(whoDisclosed, HashAlgorithmName.SHA384, RSASignaturePadding.Pss);

		this.Payload = whoDisclosed;
		this.Signature = whoDisclosedSign;
	}

	[Key(0)]
	public byte[] Payload { get; }

	[Key(1)]
	public byte[] Signature { get; }

	public T? VerifyAndDeserialize(RSA publicKey, byte[] publicKeyBytes)
	{
		var value = MessagePackSerializer.Deserialize<T>(this.Payload);
		if (this.Verify(publicKeyBytes, publicKey))
			return value;

		return default;
	}

	public T? Deserialize() => MessagePackSerializer.Deserialize<T>(this.Payload);

	private bool Verify(byte[] publicKeyBytes1, RSA publicKey)
	{
		// A valid signature alone is not enough: the verifying key must also encode through
		// Crypto.ToBytes to the expected bytes, so a signature from another key returns false.
		var verified = publicKey.VerifyData(this.Payload, this.Signature, HashAlgorithmName.SHA384, RSASignaturePadding.Pss);
		if (verified)
		{
			var publicKeyBytes2 = Crypto.ToBytes(publicKey);
			return Sodium.Utilities.Compare(publicKeyBytes1, publicKeyBytes2);
		}

		return verified;
	}
}
