/*
 * Shared logger contract plus a way to change the log4net level at run time.
 */
using log4net.Core;

namespace GalraNo.Api.Nexus.ServiceManager.Common
{
    public interface ILogger : GalraNo.Api.Common.Logger.ILogger
    {
        void SetLogLevel(Level logLevel);
    }
}
