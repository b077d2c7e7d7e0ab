/*
 * Converts between Unix epoch seconds and DateTime; for example, 86400 becomes 1970-01-02 00:00,
 * and converts back.
 */
using System;

namespace GalraNo.Api.Nexus.Common.Extensions
{
  public static class DateTimeExtensions
  {
    public static DateTime FromEpoch(this long epoch)
    {
      return new DateTime(1970, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified).AddSeconds(epoch);
    }

    public static long ToEpoch(this DateTime dateTime)
    {
      // The subtraction ignores Kind, so no time-zone conversion happens, and the cast drops
      // fractional seconds toward zero.
      return (long)(dateTime - new DateTime(1970, 1, 1)).TotalSeconds;
    }
  }
}
