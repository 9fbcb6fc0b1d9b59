/// <summary>
/// Clears all but the highest 8 bits: 0x12345678 becomes 0x12000000.
/// </summary>
internal static class BitMasks
{
    public static int KeepTopByte(int stepSequence)
    {
        return stepSequence & unchecked((int)0xFF000000);
    }
}
