/*
 * Checks that LicenseEngine.Decrypt refuses with ArgumentException both keys that won't decrypt
 * and decrypted text that names no client.
 */
using GalraNo.Api.Common.Encryption;
using GalraNo.Api.Nexus.Engines.Contracts;
using GalraNo.Api.Nexus.Tests.Part001;
using Xunit;

namespace GalraNo.Api.Nexus.Tests.Part002
{
    public class LicenseEngineTests
    {
        /// <summary>
        /// The encryption provider returns the given text for any key, so only the engine's own
        /// reading of the decrypted licence is tested.
        /// </summary>
        private static LicenseEngine EngineDecryptingTo(string text) =>
            new LicenseEngine(Fake<IEncryptionProvider>.Of(("DecryptLicenseKey", _ => text)));

        [Theory]
        [InlineData("not-a-licence")]
        [InlineData("QUJDREVGR0g=")]
        [InlineData("")]
        [InlineData(null)]
        public void AnInvalidLicenceKeyIsRefused(string licence)
        {
            Assert.Throws<ArgumentException>(() => new LicenseEngine(new EncryptionProvider()).Decrypt(licence));
        }

        [Theory]
        [InlineData("{\"key\":\"K-1\",\"productId\":\"API\"}")]
        [InlineData("{\"key\":\"K-1\",\"clientName\":\" \",\"productId\":\"API\"}")]
        [InlineData("null")]
        [InlineData("[1,2]")]
        public void ALicenceThatNamesNoClientIsRefused(string decrypted)
        {
            Assert.Throws<ArgumentException>(() => EngineDecryptingTo(decrypted).Decrypt("cipher"));
        }
    }
}
