using Xunit;

namespace Obvilin.Client.Tests
{
    public class ByteBufferStreamTests
    {
        [Fact]
        public void BigEndianInt32IsReadHighByteFirst()
        {
            var stream = new ByteBufferStream(new byte[] { 0x01, 0x02, 0x03, 0x04 }, false);

            Assert.Equal(0x01020304, stream.ReadBigEndianInt32());
        }
    }
}
