/*
 * Hash helpers: HMAC-SHA256 with a key and SHA-1 return raw bytes, while MD5 returns a string.
 */
namespace GalraNo.Api.Nexus.Common.Providers
{
    public interface ICryptoProvider
    {
        byte[] HmacSha256(byte[] key, byte[] message);
        byte[] Sha1(byte[] message);
        string Md5(byte[] content);
    }
}
