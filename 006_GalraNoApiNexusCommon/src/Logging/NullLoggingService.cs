/*
 * Implements ILogger with every method empty, so it can be passed wherever an ILogger is required
 * when no output is wanted. Messages, format arguments and exceptions are all discarded, and no
 * method throws.
 */
using System;
using GalraNo.Api.Common.Logger;

namespace GalraNo.Api.Nexus.Common.Logging
{
    public class NullLoggingService : ILogger
    {
        public void Debug(string message)
        {
        }
        public void Error(string message)
        {
        }
        public void Error(Exception ex)
        {
        }
        public void Error(string message, Exception ex)
        {
        }
        public void Info(string message)
        {
        }
        public void Info(string message, params object[] objs)
        {
        }
        public void Warn(string message)
        {
        }
        public void Fatal(string message)
        {
        }
        public void Fatal(Exception ex)
        {
        }
        public void Shutdown()
        {
        }
    }
}
