/*
 * Holds one 4096-bit RSA key pair in an IMemoryCache and uses it to decrypt Base64 passwords into
 * SecureStrings, to decrypt and encrypt byte arrays with PKCS#1 v1.5 padding, and to publish the
 * public key as XML or PEM. Every operation fetches the pair through GetEncryptionContext, which
 * builds it under a lock when the cache lacks it and caches it for 30 minutes. On eviction,
 * Callback disposes the old pair and builds a new one, so data encrypted with an earlier public
 * key fails to decrypt once the pair is replaced. ExportPublicKey writes the DER public-key
 * structure by hand, while ImportPublicKey reads a PEM through BouncyCastle.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Security;
using System.Text;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Primitives;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.OpenSsl;
using Org.BouncyCastle.Security;

namespace GalraNo.Api.Nexus.Common.Cryptography
{
    public class RsaEncryptionService : IEncryptionService
    {
        /// <summary>
        /// A fixed cache key, so every instance using the same IMemoryCache shares one key pair.
        /// </summary>
        private const string EncryptionContextKey = "EncryptionService.EncryptionContextKey";
        private readonly IMemoryCache _memoryCache;
        /// <summary>
        /// A 4096-bit key gives 512-byte ciphertexts and, with PKCS#1 v1.5 padding, plaintexts of
        /// at most 512 - 11 = 501 bytes.
        /// </summary>
        public const int KEY_SIZE = 4096;
        private readonly TimeSpan _cacheExpirationTime = TimeSpan.FromMinutes(30);
        /// <summary>
        /// Serializes lookup and creation so that concurrent callers do not each generate a key
        /// pair.
        /// </summary>
        private readonly object _lockObject = new object();
        private readonly IPublicKeyParser _publicKeyParser;

        public static Encoding Encoding => Encoding.UTF8;

        public RsaEncryptionService(IMemoryCache memoryCache, IPublicKeyParser publicKeyParser)
        {
            _memoryCache = memoryCache;
            _publicKeyParser = publicKeyParser;
            // Starts key generation in the background so it can finish before the first request; a
            // caller arriving meanwhile waits on the lock.
            System.Threading.Tasks.Task.Factory.StartNew(GetEncryptionContext);
        }

        public string GetPublicKey()
        {
            // false leaves out the private parameters.
            return GetEncryptionContext().RsaCryptoServiceProvider.ToXmlString(false);
        }

        private EncryptionContext GetEncryptionContext()
        {
            EncryptionContext encryptionContext;
            lock (_lockObject)
            {
                // A cached null counts as missing.
                if (_memoryCache.TryGetValue(EncryptionContextKey, out encryptionContext) && encryptionContext != null)
                {
                    return encryptionContext;
                }

                encryptionContext = new EncryptionContext();
                encryptionContext.RsaCryptoServiceProvider = new RSACryptoServiceProvider(KEY_SIZE);
                encryptionContext.RsaParameters = encryptionContext.RsaCryptoServiceProvider.ExportParameters(false);

                string xmlParameters = encryptionContext.RsaCryptoServiceProvider.ToXmlString(false);
                // Can be null if parsing fails; ExportPublicKey builds the key itself in that
                // case.
                encryptionContext.PublicKey = _publicKeyParser.ParseXmlParameters(xmlParameters);

                // Expiry is set twice, by absolute time and by a token cancelled after the same 30
                // minutes; whichever evicts the entry triggers Callback.
                var options = new MemoryCacheEntryOptions()
                        .SetAbsoluteExpiration(DateTimeOffset.Now.AddSeconds(_cacheExpirationTime.TotalSeconds))
                        .SetPriority(CacheItemPriority.Normal)
                        .AddExpirationToken(new CancellationChangeToken(new System.Threading.CancellationTokenSource(_cacheExpirationTime).Token))
                        .RegisterPostEvictionCallback(Callback);

                _memoryCache.Set(EncryptionContextKey, encryptionContext, options);
                return encryptionContext;
            }
        }

        /// <summary>
        /// Runs after any eviction: it disposes the evicted pair, then calls GetEncryptionContext
        /// to cache a new one at once rather than on the next request.
        /// </summary>
        private void Callback(object key, object value, EvictionReason reason, object state)
        {
            (value as EncryptionContext)?.Dispose();
            // Recreate the cache
            GetEncryptionContext();
        }

        public SecureString DecryptPassword(string password)
        {
            // Blank input gives null instead of throwing.
            if (string.IsNullOrWhiteSpace(password))
                return null;

            // Expects Base64 of a PKCS#1 v1.5 ciphertext made with the current public key; other
            // input throws FormatException or CryptographicException.
            var clearBytes = GetEncryptionContext().RsaCryptoServiceProvider.Decrypt(Convert.FromBase64String(password), false);
            var secureString = new SecureString();

            // Decodes the plaintext as UTF-8 and copies it character by character into the
            // SecureString.
            foreach (var c in Encoding.GetChars(clearBytes))
            {
                secureString.AppendChar(c);
            }

            return secureString;
        }

        public T Decrypt<T>(byte[] data)
        {
            // Null gives default(T), for example null for string or 0 for int.
            if (data == null)
                return default(T);

            var clearBytes = GetEncryptionContext().RsaCryptoServiceProvider.Decrypt(data, false);
            string clearAsString = Encoding.GetString(clearBytes);

            try
            {
                // Converts the decrypted text, for example "42" to 42 when T is int; only
                // InvalidCastException becomes default(T), so a FormatException from non-numeric
                // text reaches the caller.
                return (T)Convert.ChangeType(clearAsString, typeof(T));
            }
            catch (InvalidCastException)
            {
                return default(T);
            }
        }

        public byte[] Encrypt(byte[] data)
        {
            if (data == null)
                throw new ArgumentNullException("data");

            // Input is limited to 501 bytes for this key size; the output is always 512 bytes.
            return GetEncryptionContext().RsaCryptoServiceProvider.Encrypt(data, false);
        }

        public string ExportPublicKey()
        {
            var context = GetEncryptionContext();

            // Falls back to the provider's own parameters when XML parsing gave no key.
            if (context.PublicKey == null)
            {
                var parameters = context.RsaCryptoServiceProvider.ExportParameters(false);
                context.PublicKey = new PublicKey()
                {
                    Exponent = parameters.Exponent,
                    Modulus = parameters.Modulus
                };
            }

            // The DER layout is SEQUENCE { SEQUENCE { OID, NULL }, BIT STRING { 0 unused bits,
            // SEQUENCE { INTEGER modulus, INTEGER exponent } } }; each nested part is written to
            // its own MemoryStream so that its length is known before its length prefix is
            // written.
            var stringWriter = new StringWriter();
            using (var memoryStream = new MemoryStream())
            {
                var binaryWriterExternal = new BinaryWriter(memoryStream);
                binaryWriterExternal.Write((byte)0x30); // SEQUENCE

                using (var innerStream = new MemoryStream())
                {
                    var binaryWriterInner = new BinaryWriter(innerStream);
                    binaryWriterInner.Write((byte)0x30); // SEQUENCE
                    // 13 = OID tag 1 + length 1 + 9 content bytes + NULL tag 1 + NULL length 1.
                    EncodeLength(binaryWriterInner, 13);
                    binaryWriterInner.Write((byte)0x06); // OBJECT IDENTIFIER
                    // Content bytes of the object identifier, already encoded, so they are written
                    // as they are.
                    var rsaEncryptionOid = new byte[] { 0x2a, 0x86, 0x48, 0x86, 0xf7, 0x0d, 0x01, 0x01, 0x01 };
                    EncodeLength(binaryWriterInner, rsaEncryptionOid.Length);
                    binaryWriterInner.Write(rsaEncryptionOid);
                    binaryWriterInner.Write((byte)0x05); // NULL
                    EncodeLength(binaryWriterInner, 0);

                    binaryWriterInner.Write((byte)0x03); // BIT STRING
                    using (var bitStringStream = new MemoryStream())
                    {
                        var bitStringWriter = new BinaryWriter(bitStringStream);
                        bitStringWriter.Write((byte)0x00); // # of unused bits
                        bitStringWriter.Write((byte)0x30); // SEQUENCE
                        using (var paramsStream = new MemoryStream())
                        {
                            var paramsWriter = new BinaryWriter(paramsStream);
                            EncodeIntegerBigEndian(paramsWriter, context.PublicKey.Modulus); // Modulus
                            EncodeIntegerBigEndian(paramsWriter, context.PublicKey.Exponent); // Exponent
                            // For a 4096-bit modulus, whose top bit is set, the modulus INTEGER
                            // alone takes 1 tag byte + 3 length bytes + 513 content bytes = 517.
                            var paramsLength = (int)paramsStream.Length;
                            EncodeLength(bitStringWriter, paramsLength);
                            // GetBuffer returns the whole internal buffer, which can be longer
                            // than the data written, so every copy from it here is limited to the
                            // stream's Length.
                            bitStringWriter.Write(paramsStream.GetBuffer(), 0, paramsLength);
                        }
                        var bitStringLength = (int)bitStringStream.Length;
                        EncodeLength(binaryWriterInner, bitStringLength);
                        binaryWriterInner.Write(bitStringStream.GetBuffer(), 0, bitStringLength);
                    }
                    var length = (int)innerStream.Length;
                    EncodeLength(binaryWriterExternal, length);
                    binaryWriterExternal.Write(innerStream.GetBuffer(), 0, length);
                }
                var base64 = Convert.ToBase64String(memoryStream.GetBuffer(), 0, (int)memoryStream.Length).ToCharArray();
                stringWriter.Write("-----BEGIN PUBLIC KEY-----\n");
                // PEM body lines hold 64 characters each; for example, 100 characters become lines
                // of 64 and 36.
                for (var i = 0; i < base64.Length; i += 64)
                {
                    stringWriter.Write(base64, i, Math.Min(64, base64.Length - i));
                    stringWriter.Write("\n");
                }
                stringWriter.Write("-----END PUBLIC KEY-----");
            }
            return stringWriter.ToString();
        }

        /// <summary>
        /// DER length: below 128 it is one byte; otherwise 0x80 plus the count of length bytes,
        /// then those bytes big-endian. Example: 513 needs two bytes and writes 0x82, 0x02, 0x01,
        /// while 128 writes 0x81, 0x80.
        /// </summary>
        private static void EncodeLength(BinaryWriter stream, int length)
        {
            if (length < 0) throw new ArgumentOutOfRangeException("length", "Length must be non-negative");
            if (length < 0x80)
            {
                // Short form
                stream.Write((byte)length);
            }
            else
            {
                // Long form
                var temp = length;
                var bytesRequired = 0;
                while (temp > 0)
                {
                    temp >>= 8;
                    bytesRequired++;
                }
                stream.Write((byte)(bytesRequired | 0x80));
                for (var i = bytesRequired - 1; i >= 0; i--)
                {
                    stream.Write((byte)((length >> (8 * i)) & 0xff));
                }
            }
        }

        /// <summary>
        /// Writes a DER INTEGER from an unsigned big-endian magnitude.
        /// </summary>
        private static void EncodeIntegerBigEndian(BinaryWriter stream, byte[] value, bool forceUnsigned = true)
        {
            stream.Write((byte)0x02); // INTEGER
            var prefixZeros = 0;
            for (var i = 0; i < value.Length; i++)
            {
                if (value[i] != 0) break;
                prefixZeros++;
            }
            // Leading zero bytes are dropped, and an empty or all-zero value is written as the
            // single byte 0.
            if (value.Length - prefixZeros == 0)
            {
                EncodeLength(stream, 1);
                stream.Write((byte)0);
            }
            else
            {
                // A top bit of 1 would read as negative, so a 0x00 byte is prepended: {0x00, 0x80}
                // skips one zero and writes length 2, then 0x00 and 0x80.
                if (forceUnsigned && value[prefixZeros] > 0x7f)
                {
                    // Add a prefix zero to force unsigned if the MSB is 1
                    EncodeLength(stream, value.Length - prefixZeros + 1);
                    stream.Write((byte)0);
                }
                else
                {
                    EncodeLength(stream, value.Length - prefixZeros);
                }
                for (var i = prefixZeros; i < value.Length; i++)
                {
                    stream.Write(value[i]);
                }
            }
        }

        /// <summary>
        /// Load a PEM formatted public key and return the corresponding RSA Crypto Service Provider.
        /// </summary>
        /// <param name="pem">Public Key in PEM format.</param>
        public static RSACryptoServiceProvider ImportPublicKey(string pem)
        {
            // The cast throws when the PEM holds anything other than RSA key parameters.
            var publicKey =
                (RsaKeyParameters)(new PemReader(new StringReader(pem)).ReadObject());
            // The caller owns the returned provider and has to dispose it.
            var rsaServiceProvider = new RSACryptoServiceProvider();
            var parameters = DotNetUtilities.ToRSAParameters(publicKey);

            rsaServiceProvider.ImportParameters(parameters);

            return rsaServiceProvider;
        }
    }
}
