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
			var array  = new char[secureString.Length];
			try 
			{
				valuePtr = Marshal.SecureStringToBSTR(secureString);				
				Marshal.Copy(valuePtr, array, 0, array.Length);
				return Encoding.UTF8.GetBytes(array);
			}
			finally
			{			    
				Array.Clear(array, 0, array.Length);
				Marshal.ZeroFreeBSTR(valuePtr);
			}			
		}
	}
}
