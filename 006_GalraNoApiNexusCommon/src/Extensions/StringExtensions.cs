using System.Security;
using GalraNo.Core.Cryptography;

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
    /// The user ID and the password are encrypted with the same key.
    /// </summary>
    public static string ToGalraNoEncryptedUid(this string uid)
    {
      return NGEncrypt.EncryptAES(uid, NGEncrypt.sNG_PASSWORD_KEY);
    }

    public static string ToGalraNoEncryptedPassword(this string password)
    {
      return NGEncrypt.EncryptAES(password, NGEncrypt.sNG_PASSWORD_KEY);
    }
  }
}
