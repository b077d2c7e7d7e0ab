/*
 * Per-level sink for LogMessage values, with a shutdown call to end logging.
 */
namespace GalraNo.Api.Common.Logger
{
    public interface ILogProvider
    {
        void Debug(LogMessage message);
        void Info(LogMessage message);
        void Error(LogMessage message);
        void Warn(LogMessage message);
        void Fatal(LogMessage message);

        /// <summary>
        /// Clean shutdown of the logging.
        /// </summary>
        void Shutdown();
    }
}
