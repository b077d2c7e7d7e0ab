/*
 * Retries an action in one of two ways. It either makes a bounded number of attempts with
 * exponential backoff and throws all collected failures at the end, or it retries indefinitely
 * every 20 seconds and logs each new distinct error.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using GalraNo.Api.Common.Logger;

namespace GalraNo.Api.Nexus.Common.Helpers
{
  public static class RetryHelper
  {
    #region Fields

    private static readonly Random _jitterer = new Random();

    /// <summary>
    /// Static, so the last logged message is shared by every call of the logger overload; an error
    /// is logged again only when its message differs from the one last logged by any caller.
    /// </summary>
    private static string _previousException = string.Empty;

    #endregion

    #region Methods

    public static void Do(Action action, int maxAttemptCount)
    {
      Do<object>(() =>
      {
        action();
        return null;
      }, maxAttemptCount);
    }

    public static void Do(Action action, ILogger logger)
    {
      Do<object>(() =>
      {
        action();
        return null;
      }, logger);
    }

    private static TimeSpan GetDefaultRetryInterval(int attempted)
    {
      // Waits 2^attempted seconds plus 0 to 99 ms of jitter: attempts 0, 1 and 2 wait about 1, 2
      // and 4 seconds.
      return TimeSpan.FromSeconds(Math.Pow(2, attempted)) + TimeSpan.FromMilliseconds(_jitterer.Next(0, 100));
    }

    private static void Do<T>(Func<T> action, int maxAttemptCount)
    {
      var exceptions = new List<Exception>();
      for (int attempted = 0; attempted < maxAttemptCount; attempted++)
      {
        try
        {
          action();
          return;
        }
        catch (Exception ex)
        {
          exceptions.Add(ex);
          // The wait follows every failure, including the last, so a maxAttemptCount of 3 sleeps
          // about 7 seconds before the AggregateException. A count of 0 or less runs nothing and
          // throws an empty AggregateException.
          Thread.Sleep(GetDefaultRetryInterval(attempted));
        }
      }
      throw new AggregateException(exceptions);
    }

    private static void Do<T>(Func<T> action, ILogger logger)
    {
      while (true)
      {
        try
        {
          action();
          return;
        }
        catch (Exception ex)
        {
          if (_previousException != ex.Message)
          {
            logger.Error(ex);
            _previousException = ex.Message;
          }
          Thread.Sleep(20000);
        }
      }
    }

    #endregion
  }
}
