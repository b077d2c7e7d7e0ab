/*
 * Copies a SecureString's characters out through an unmanaged BSTR and returns them as UTF-8
 * bytes, clearing the char buffer and zero-freeing the BSTR even when copying fails.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;
using System.Text;

namespace GalraNo.Api.Common.Extensions
{
	public static class SecureStringExtensions
	{
		public static byte[] ToUnSecureByteArray(this SecureString secureString)
		{
			IntPtr valuePtr = IntPtr.Zero;
			var chars  = new char[secureString.Length];
			try 
			{
				valuePtr = Marshal.SecureStringToBSTR(secureString);				
				Marshal.Copy(valuePtr, chars, 0, chars.Length);
				return Encoding.UTF8.GetBytes(chars);
			}
			finally
			{			    
				Array.Clear(chars, 0, chars.Length);
				Marshal.ZeroFreeBSTR(valuePtr);
			}			
		}
	}
}
