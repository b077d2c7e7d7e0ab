/*
 * Declares encrypt and decrypt operations on strings, byte arrays and objects; one Decrypt
 * overload also takes a password and encoding.
 */
using System.Text;

namespace GalraNo.Api.Common.Encryption
{
    public interface IAesEncryptionProvider
    {
        string Decrypt(string data);
        string Decrypt(string data, string password, Encoding encoding);
        object Decrypt(byte[] data);
        string Encrypt(string data);
        byte[] Encrypt(object data);
    }
}
