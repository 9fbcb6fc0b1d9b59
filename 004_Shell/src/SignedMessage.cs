/*
 * Pairs a MessagePack-serialized value with a libsodium detached signature. One constructor takes
 * stored bytes as they are; the other serializes a value and signs it with a key pair's private
 * key. GetValue deserializes the payload and then verifies the signature.
 */
#nullable enable
using MessagePack;
using Sodium;

[MessagePackObject]
public sealed class SignedMessage<T>
    where T : class, aor
{
    [SerializationConstructor]
    public SignedMessage(byte[] payload, byte[] signature)
    {
        Payload = payload;
        Signature = signature;
    }

    public SignedMessage(T value, KeyPair keyPair)
    {
        var data = MessagePackSerializer.Serialize(value);

        var signature = PublicKeyAuth.SignDetached(data, keyPair.PrivateKey);

        Payload = data;
        Signature = signature;
    }

    [Key(0)]
    public byte[] Payload { get; }           // MessagePack

    [Key(1)]
    public byte[] Signature { get; }

    public T? GetValue()
    {
        var value = MessagePackSerializer.Deserialize<T>(Payload);       // MessagePack

        // The verifying public key comes from the deserialized value itself, via
        // __ne7fec649e6e6b854d31dcade. When verification fails, the result is null.
        if (this.Verify(value.__ne7fec649e6e6b854d31dcade()) == true)
            return value;

        return default;
    }

    private bool Verify(byte[] publicKey)
    {
        return PublicKeyAuth.VerifyDetached(Signature, Payload, publicKey);
    }
}
