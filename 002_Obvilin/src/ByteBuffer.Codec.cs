/// <summary>
/// How ByteBuffer stores a byte: XOR-ed with a mask taken from its index, so the stored byte depends on value and
/// position, and decoding with the same index gives the value back.
/// </summary>
internal sealed partial class ByteBuffer
{
    private static byte EncodeByte(byte value, int index) => (byte)(value ^ IndexMask(index));

    private static byte DecodeByte(byte stored, int index) => (byte)(stored ^ IndexMask(index));

    private static byte IndexMask(int index) => (byte)(index * 167 + 91);
}
