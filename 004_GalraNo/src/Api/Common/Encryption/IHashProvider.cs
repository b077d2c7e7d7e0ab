/*
 * Declares hashing helpers: HMAC, MD5, SHA-1 and HMAC-SHA256, with hex and Base64 formatting.
 */
namespace GalraNo.Api.Common.Encryption
{
    public interface IHashProvider
    {
        byte[] HmacHash(string data);
        byte[] HmacHash(byte[] data);
        string Hash(string value);
        string HashBytesToHex(byte[] bytes);
        string HashBytesToBase64(byte[] bytes);
        string HmacHash(byte[] value, byte[] key);
        string Md5(string value);
        string Sha1(string value);
        byte[] Sha1(byte[] message);
        byte[] HmacSha256(byte[] key, byte[] message);
    }
}
