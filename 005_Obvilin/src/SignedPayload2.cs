/*
 * Holds a MessagePack-serialized value and a detached Sodium signature over exactly those bytes;
 * one constructor signs a value with a key pair, and the other rebuilds an instance when it is
 * deserialized.
 */
using MessagePack;

using Sodium;

[MessagePackObject]
public sealed class SignedPayload2<T> where T : class, ISignable
{
    [Key(0)]
    public byte[] Payload { get => payload; }
    [Key(1)]
    public byte[] Signature { get => signature; }

    private readonly byte[] payload;

    private readonly byte[] signature;

    /// <summary>
    /// MessagePack uses this constructor when reading; it stores the bytes without checking the
    /// signature.
    /// </summary>
    [SerializationConstructor]
    public SignedPayload2(
        byte[] payload,
        byte[] signature)
    {
        this.payload = payload;
        this.signature = signature;
    }

    public SignedPayload2(
        T value,
        KeyPair keyPair)
    {
        byte[] serialized = MessagePackSerializer.Serialize(value);
        byte[] signed = PublicKeyAuth.SignDetached(serialized, keyPair.PrivateKey);
        payload = serialized;
        signature = signed;
    }

    /// <summary>
    /// Deserializes first because the public key used for checking is read from the value itself;
    /// returns null when the signature does not match the payload bytes.
    /// </summary>
    public T? DeserializeVerified()
    {
        T value =
            MessagePackSerializer.Deserialize<T>(Payload);
        bool verified = Verify(value.GetPublicKey());
        return verified ? value : null;
    }

    private bool Verify(byte[] publicKey) =>
        PublicKeyAuth.VerifyDetached(Signature, Payload, publicKey);
}
