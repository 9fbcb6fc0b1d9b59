using System.Text;
using Obvilin.Service.Shared;
using Xunit;

namespace Obvilin.Service.Tests
{
    public class AssociationFileTests
    {
        [Fact]
        public void AWrittenAssociationFileReadsBackWithItsHash()
        {
            var file = AssociationFileHandler.TryGenerateFile(new AssociationFileHandler.Data("key-1234", true));

            var read = AssociationFileHandler.TryParseFile(file);

            Assert.Equal(new AssociationFileHandler.Data("key-1234", true), read.Data);
            Assert.Matches("^[0-9a-f]{32}$", read.MurmurHash);
            Assert.Equal(read.MurmurHash, AssociationFileHandler.TryParseFile(file).MurmurHash);
        }

        [Theory]
        [InlineData("com.obvilin.association-file\nassociation-key=key-1234\n")]
        [InlineData("com.obvilin.association-file\nassociation-key=k!y\nremember=Y\n")]
        [InlineData("com.obvilin.association-file\nassociation-key=key-1234\nassociation-key=key-5678\nremember=N\n")]
        [InlineData("other-file\nassociation-key=key-1234\nremember=Y\n")]
        public void AFileMissingAValueOrHoldingABadOrRepeatedOneIsRefused(string text)
        {
            Assert.Null(AssociationFileHandler.TryParseFile(Encoding.UTF8.GetBytes(text)));
        }

        [Fact]
        public void NoFileIsWrittenForAnInvalidKey()
        {
            Assert.Null(AssociationFileHandler.TryGenerateFile(new AssociationFileHandler.Data("no", false)));
        }
    }
}
