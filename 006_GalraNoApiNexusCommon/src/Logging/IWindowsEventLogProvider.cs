/*
 * Event log operations behind an interface: check whether a source exists, create it in a named
 * log, and write entries of a given type.
 */
using System.Diagnostics;

namespace GalraNo.Api.Nexus.Common.Logging
{
    public interface IWindowsEventLogProvider
    {
        bool SourceExists(string source);
        void CreateEventSource(string source, string logName);
        void WriteEntry(string source, string message, EventLogEntryType type);
    }
}
