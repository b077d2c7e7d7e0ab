/*
 * Forwards source lookup, source registration and entry writing straight to the static
 * System.Diagnostics.EventLog methods, so the helper can call an interface instead of those
 * statics.
 */
using System.Diagnostics;

namespace GalraNo.Api.Nexus.Common.Logging
{
    public class WindowsEventLogProvider : IWindowsEventLogProvider
    {
        public bool SourceExists(string source)
        {
            return EventLog.SourceExists(source);
        }
        public void CreateEventSource(string source, string logName)
        {
            EventLog.CreateEventSource(source, logName);
        }

        public void WriteEntry(string source, string message, EventLogEntryType type)
        {
            EventLog.WriteEntry(source, message, type);
        }
    }
}
