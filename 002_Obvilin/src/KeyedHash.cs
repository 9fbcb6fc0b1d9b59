using Org.BouncyCastle.Crypto.Digests;
using Org.BouncyCastle.Crypto.Macs;
using Org.BouncyCastle.Crypto.Parameters;

/// <summary>
/// HMAC-SHA1 fed in pieces, as Pbkdf2Bytes uses it to compute what Rfc2898DeriveBytes computes
/// where the framework's own HMACSHA1 is refused; handed on to BouncyCastle's managed HMac.
/// Finish writes the MAC and starts over with the same key.
/// </summary>
internal sealed class KeyedHash
{
    private readonly HMac mac = new HMac(new Sha1Digest());

    public int GetHashSize()
    {
        return mac.GetMacSize();
    }

    public void Init(byte[] key)
    {
        mac.Init(new KeyParameter(key));
    }

    public void Update(byte[] input, int offset, int count)
    {
        mac.BlockUpdate(input, offset, count);
    }

    public void Finish(byte[] output, int offset)
    {
        mac.DoFinal(output, offset);
    }
}
