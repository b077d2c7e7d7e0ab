using System.Reflection;
using GalraNo.Api.Common.Encryption;
using GalraNo.Api.Nexus.Engines.Contracts;
using Xunit;

namespace GalraNo.Api.Nexus.Tests.Part002
{
    public class LicenseEngineTests
    {
        /// <summary>An encryption provider whose licence decryption gives a fixed text.</summary>
        public class Decrypted : DispatchProxy
        {
            public string Text;
            protected override object Invoke(MethodInfo targetMethod, object[] args) => Text;
        }

        private static LicenseEngine EngineDecryptingTo(string text)
        {
            var provider = DispatchProxy.Create<IEncryptionProvider, Decrypted>();
            ((Decrypted)(object)provider).Text = text;
            return new LicenseEngine(provider);
        }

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
