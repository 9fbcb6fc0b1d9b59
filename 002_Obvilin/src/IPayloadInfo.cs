/// <summary>
/// Exposes a payload's count, hash bytes and total length, the length as a 64-bit value.
/// </summary>
internal interface IPayloadInfo
{
	int ReadCount();
	byte[] GetHashBytes();
	long GetTotalLength();
}
