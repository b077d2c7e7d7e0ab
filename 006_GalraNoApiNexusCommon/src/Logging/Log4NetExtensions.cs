/*
 * Adds a Trace-level method to log4net's ILog that returns before doing any logging work when
 * Trace is disabled for the logger.
 */
using System.Reflection;
using log4net;
using log4net.Core;

namespace GalraNo.Api.Nexus.Common.Logging
{
    public static class Log4NetExtensions
    {
        public static void Trace(this ILog log, object message)
        {
            if (!log.Logger.IsEnabledFor(Level.Trace))
                return;
            log.Logger.Log(MethodBase.GetCurrentMethod().DeclaringType, Level.Trace, message, null);
        }
    }
}
