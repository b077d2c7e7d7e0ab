using System.Security;
using GalraNo.Api.Common.Encryption;

namespace GalraNo.Api.Nexus.Common.Extensions
{
  public static class StringExtensions
  {
    /// <summary>
    /// Returns null rather than an empty SecureString for null or whitespace input, so callers must
    /// check.
    /// </summary>
    public static SecureString ToSecureString(this string source)
    {
      if (string.IsNullOrWhiteSpace(source))
        return null;

      var secure = new SecureString();

      foreach (char c in source)
      {
        secure.AppendChar(c);
      }

      return secure;
    }

    /// <summary>
    /// The user ID and the password are encrypted with the same key: AES with the GalraNo
    /// password key, as hex of the base64 cipher text.
    /// </summary>
    public static string ToGalraNoEncryptedUid(this string uid)
    {
      return new AesEncryptionProvider().Encrypt(uid);
    }

    public static string ToGalraNoEncryptedPassword(this string password)
    {
      return new AesEncryptionProvider().Encrypt(password);
    }
  }
}
