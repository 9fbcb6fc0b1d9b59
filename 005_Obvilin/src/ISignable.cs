/// <summary>
/// A value signed with the key pair whose public key it carries.
/// </summary>
public interface ISignable
{
    byte[] GetPublicKey();
}
