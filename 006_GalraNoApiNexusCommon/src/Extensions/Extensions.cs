/*
 * Helpers for reading SqlDataReader columns as a requested type and for substring tests with an
 * explicit StringComparison.
 */
using System;
using Microsoft.Data.SqlClient;

namespace GalraNo.Api.Nexus.Common.Extensions
{
  public static class Extensions
  {
    public static T SafeGetValue<T>(this SqlDataReader reader, int colIndex)
    {
      if (reader.IsDBNull(colIndex))
        return default(T);
      // Only InvalidCastException falls back to default; a FormatException or OverflowException
      // from Convert.ChangeType, such as "abc" read as int, propagates.
      try
      {
        return (T) Convert.ChangeType(reader.GetValue(colIndex), typeof (T));
      }
      catch (InvalidCastException)
      {
        return default(T);
      }
    }

    public static bool Contains(this string source, string toCheck, StringComparison stringComparison)
    {
      // An empty toCheck gives index 0 and so counts as contained.
      return source.IndexOf(toCheck, stringComparison) >= 0;
    }
  }
}
