/*
 * Reads a setting and converts it with Convert.ChangeType; a missing key or a failed conversion,
 * such as abc read as int, returns defaultValue.
 */
using System;
using System.Collections.Specialized;

namespace GalraNo.Api.Common.Extensions
{
	public static class NameValueCollectionExtensions
	{
		public static T GetWithDefault<T>(this NameValueCollection settings, string key, T defaultValue)
		{
			if (settings[key] == null)
			{
				return defaultValue;
			}

			T result;
			try
			{
				result = (T)Convert.ChangeType(settings[key], typeof(T));
			}
			catch (Exception)
			{
				return defaultValue;
			}
			return result;
		}
	}
}
