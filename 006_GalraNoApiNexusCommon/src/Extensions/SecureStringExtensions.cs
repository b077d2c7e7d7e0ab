/*
 * Copies a SecureString out into plain bytes or a plain string through unmanaged buffers, which
 * are zeroed and freed in finally blocks whether or not the copy succeeds.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;
using System.Text;

namespace GalraNo.Api.Nexus.Common.Extensions
{
  public static class SecureStringExtensions
  {
    public static byte[] ToUnSecureByteArray(this SecureString secureString)
    {
      IntPtr bstr = IntPtr.Zero;
      char[] chars = new char[secureString.Length];

      try
      {
        bstr = Marshal.SecureStringToBSTR(secureString);
        // The length comes from the SecureString, so exactly its characters are copied from the
        // BSTR. The char buffer is cleared afterwards, leaving only the UTF-8 byte array, which
        // the caller owns.
        Marshal.Copy(bstr, chars, 0, chars.Length);
        return Encoding.UTF8.GetBytes(chars);
      }
      finally
      {
        Array.Clear(chars, 0, chars.Length);
        Marshal.ZeroFreeBSTR(bstr);
      }
    }

    public static string ToUnsecureString(this SecureString value)
    {
      var unsecureString = string.Empty;

      IntPtr unmanagedString = IntPtr.Zero;

      try
      {
        unmanagedString = Marshal.SecureStringToGlobalAllocUnicode(value);
        // The result is an ordinary managed string; only the unmanaged copy is zeroed.
        unsecureString = Marshal.PtrToStringUni(unmanagedString);
      }
      finally
      {
        Marshal.ZeroFreeGlobalAllocUnicode(unmanagedString);
      }

      return unsecureString;
    }
  }
}
