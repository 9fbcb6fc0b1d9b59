using System.Security.Cryptography;
using Obvilin.Service.Shared;
using Xunit;

namespace Obvilin.Service.Tests
{
    public class SmtpPasswordEncryptionTests
    {
        [Fact]
        public void AnEncryptedPasswordDecryptsWithItsOwnSaltOnly()
        {
            var encrypted = SMTPSettingsPasswordEncryption.TryEncryptPassword("glass är gott").Value;
            var other = SMTPSettingsPasswordEncryption.TryEncryptPassword("glass är gott").Value;

            Assert.Equal("glass är gott", SMTPSettingsPasswordEncryption.TryDecryptPassword(encrypted.PasswordEncrypted, encrypted.PasswordSalt));
            Assert.NotEqual(encrypted.PasswordEncrypted, other.PasswordEncrypted);
            string withOtherSalt;
            try { withOtherSalt = SMTPSettingsPasswordEncryption.TryDecryptPassword(encrypted.PasswordEncrypted, other.PasswordSalt); }
            catch (CryptographicException) { withOtherSalt = null; }
            Assert.NotEqual("glass är gott", withOtherSalt);
        }
    }
}
