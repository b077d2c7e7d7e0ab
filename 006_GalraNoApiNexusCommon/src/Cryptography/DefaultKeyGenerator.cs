/*
 * Returns key bytes: when built with a non-blank key, its UTF-8 bytes whatever count asks for (for
 * example "abc" gives 3 bytes); otherwise count bytes from a cryptographic random generator
 * created once per instance.
 */
using System.Security.Cryptography;
using System.Text;

namespace GalraNo.Api.Nexus.Common.Cryptography
{
    public class DefaultKeyGenerator : IKeyGenerator
    {
        private readonly string _key;

        private readonly RNGCryptoServiceProvider _provider = new RNGCryptoServiceProvider();

        public DefaultKeyGenerator(string key)
        {
            _key = key;
        }

        public DefaultKeyGenerator()
        { }

        public byte[] GetBytes(int count)
        {
            if (!string.IsNullOrWhiteSpace(_key))
                return Encoding.UTF8.GetBytes(_key);

            var result = new byte[count];
            _provider.GetBytes(result);
            return result;
        }
    }
}
