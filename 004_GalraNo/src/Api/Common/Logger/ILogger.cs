/*
 * Logging contract with string and exception overloads per level; SignatureProvider logs through
 * it.
 */
using System;

namespace GalraNo.Api.Common.Logger
{
    public interface ILogger
    {
        void Debug(string message);
        void Error(string message);
        void Error(Exception ex);
        void Error(string message, Exception ex);
        void Info(string message);
        void Warn(string message);
        void Fatal(string message);
        void Fatal(Exception ex);
        /// <summary>
        /// Clean shutdown of the logging.
        /// </summary>
        void Shutdown();
    }

}
