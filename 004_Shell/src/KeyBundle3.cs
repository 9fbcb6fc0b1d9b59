using MessagePack;

/// <summary>
/// Key material serialized by index; arrays are stored by reference, so changing a caller's array
/// changes this bundle.
/// </summary>
[MessagePackObject(false)]
public sealed class KeyBundle3 : MessageBase2, IConstructible<Message2>, IMarker
{
    private readonly byte[] publicKey;
    private readonly byte[] privateKey;
    private readonly byte[] salt;

    public KeyBundle3(byte[] a, byte[] b, byte[] c)
    {
        publicKey = a;
        privateKey = b;
        salt = c;
    }

    [Key(0)]
    public byte[] PublicKey
    {
        get
        {
            return publicKey;
        }
    }

    /// <summary>
    /// Travels in the same message as the public key and salt.
    /// </summary>
    [Key(1)]
    public byte[] PrivateKey
    {
        get
        {
            return privateKey;
        }
    }

    [Key(2)]
    public byte[] Salt
    {
        get
        {
            return salt;
        }
    }
}
