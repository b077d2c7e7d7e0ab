/*
 * Contract for writing an error entry under a named event log source.
 */
namespace GalraNo.Api.Nexus.Common.Logging
{
    public interface IWindowsEventLogHelper
    {
        void WriteError(string source, string message);
    }
}
