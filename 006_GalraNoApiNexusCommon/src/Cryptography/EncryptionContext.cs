/*
 * Bundles one RSA key pair's provider with its exported public parameters and parsed public key,
 * as cached by RsaEncryptionService; disposing releases only the provider.
 */
using System;
using System.Security.Cryptography;

namespace GalraNo.Api.Nexus.Common.Cryptography
{
    public class EncryptionContext : IDisposable
    {
        public RSACryptoServiceProvider RsaCryptoServiceProvider { get; set; }

        public RSAParameters RsaParameters { get; set; }

        public PublicKey PublicKey { get; set; }

        public void Dispose()
        {
            RsaCryptoServiceProvider?.Dispose();
        }
    }
}
