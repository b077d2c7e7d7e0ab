/*
 * Writes error entries to the Windows Application event log through an injected
 * IWindowsEventLogProvider, registering the source first if it is not registered yet. A blank
 * source or message is rejected before any event log call. Any failure while registering or
 * writing is rethrown as a plain Exception that carries the source and the message, with the
 * original exception as its inner exception.
 */
using System;
using System.Diagnostics;

namespace GalraNo.Api.Nexus.Common.Logging
{
    public class WindowsEventLogHelper : IWindowsEventLogHelper
    {
        private const string LogName = "Application";

        private readonly IWindowsEventLogProvider _windowsEventLogProvider;

        public WindowsEventLogHelper(IWindowsEventLogProvider windowsEventLogProvider)
        {
            _windowsEventLogProvider = windowsEventLogProvider;
        }
        public void WriteError(string source, string message)
        {
            WriteEntry(source, message, EventLogEntryType.Error);
        }
        private void WriteEntry(string source, string message, EventLogEntryType type)
        {
            // These checks sit outside the try, so their ArgumentExceptions reach the caller
            // unwrapped.
            if (string.IsNullOrWhiteSpace(source))
            {
                throw new ArgumentException("The Windows event log source must be provided.", nameof(source));
            }
            if (string.IsNullOrWhiteSpace(message))
            {
                throw new ArgumentException("The Windows event log message must be provided.", nameof(message));
            }

            try
            {
                AddSourceIfNeeded(source);

                _windowsEventLogProvider.WriteEntry(source, message, type);
            }
            catch (Exception ex)
            {
                throw new Exception($"Unable to write to the Windows event log. Source={source} Message={message}", ex);
            }
        }
        private void AddSourceIfNeeded(string source)
        {
            // This is checked on every write, so a source that is already registered is never
            // created again.
            if (_windowsEventLogProvider.SourceExists(source))
                return;
            _windowsEventLogProvider.CreateEventSource(source, LogName);
        }
    }
}
