/*
 * Round-trips strings, SecureStrings and byte arrays through EncryptionProvider's user and
 * password keys, and checks how DecryptLicenseKey refuses malformed input.
 */
using System.Net;
using System.Text;
using GalraNo.Api.Common.Encryption;
using Xunit;

namespace GalraNo.Api.Nexus.Tests.Part004
{
    public class EncryptionTests
    {
        [Fact]
        public void EncryptsAndDecryptsWithTheUserAndPasswordKeys()
        {
            var provider = new EncryptionProvider();

            var user = provider.EncryptWithUserKey("apiuser");
            Assert.Equal("apiuser", provider.DecryptWithUserKeyToString(user));

            // NetworkCredential converts the text to a SecureString for the SecureString overload;
            // decrypting with Encoding.Unicode restores the text.
            var password = provider.EncryptWithPasswordKey(new NetworkCredential("", "S3cret!").SecurePassword);
            Assert.Equal("S3cret!", provider.DecryptWithPasswordKeyToString(password, Encoding.Unicode));
            var secure = provider.DecryptWithPasswordKeyToSecureString(password, Encoding.Unicode);
            Assert.Equal("S3cret!", new NetworkCredential("", secure).Password);

            // The bytes include 0 and 255 so both ends of the byte range must survive the round
            // trip.
            var bytes = new byte[] { 0, 1, 2, 254, 255 };
            Assert.Equal(bytes, provider.DecryptWithUserKeyToByteArray(provider.EncryptWithUserKey(bytes)));
            // The same input encrypted under the two keys gives different output.
            Assert.NotEqual(provider.EncryptWithUserKey(bytes), provider.EncryptWithPasswordKey(bytes));
        }

        /// <summary>
        /// Two malformed values give FormatException, while an empty string gives
        /// ArgumentNullException instead.
        /// </summary>
        [Theory]
        [InlineData("not-a-licence", typeof(FormatException))]
        [InlineData("QUJD", typeof(FormatException))]
        [InlineData("", typeof(ArgumentNullException))]
        public void AnInvalidLicenceKeyIsRefused(string licence, Type refusal)
        {
            Assert.Throws(refusal, () => new EncryptionProvider().DecryptLicenseKey(licence));
        }
    }
}
