/*
 * Compares DefaultHashProvider's outputs against standard test vectors for "abc" under MD5,
 * SHA-256 and SHA-1, and against an HMAC-SHA256 vector. Text results are hex, except that
 * HashBytesToBase64 returns Base64, and the byte-returning methods are hex-encoded by the test.
 */
using System.Text;
using Xunit;
using HashProvider = GalraNo.Api.Common.Encryption.DefaultHashProvider;

namespace GalraNo.Api.Nexus.Tests.Part004
{
    public class HashTests
    {
        [Fact]
        public void HashesMatchKnownVectors()
        {
            var hash = new HashProvider();

            // MD5 text comes out in lower-case hex, while Hash and Sha1 produce upper-case hex.
            Assert.Equal("900150983cd24fb0d6963f7d28e17f72", hash.Md5("abc"));
            Assert.Equal("BA7816BF8F01CFEA414140DE5DAE2223B00361A396177A9CB410FF61F20015AD", hash.Hash("abc"));
            // This is the same SHA-256 digest as the line above, given as Base64 of the raw bytes.
            Assert.Equal("ungWv48Bz+pBQUDeXa4iI7ADYaOWF3qctBD/YfIAFa0=", hash.HashBytesToBase64(Encoding.UTF8.GetBytes("abc")));
            Assert.Equal("A9993E364706816ABA3E25717850C26C9CD0D89D", Convert.ToHexString(hash.Sha1(Encoding.UTF8.GetBytes("abc"))));
            // The text form writes each byte without its leading zero (06 -> 6), as the NG password hashes are kept.
            Assert.Equal("A9993E36476816ABA3E25717850C26C9CD0D89D", hash.Sha1("abc"));

            // RFC 4231, test case 2
            var key = Encoding.ASCII.GetBytes("Jefe");
            var data = Encoding.ASCII.GetBytes("what do ya want for nothing?");
            const string hmac = "5BDCC146BF60754E6A042426089575C75A003F089D2739839DEC58B964EC3843";
            // HmacHash takes data then key and returns hex, while HmacSha256 takes key then data
            // and returns bytes; both must give the same digest.
            Assert.Equal(hmac, hash.HmacHash(data, key));
            Assert.Equal(hmac, Convert.ToHexString(hash.HmacSha256(key, data)));
        }
    }
}
