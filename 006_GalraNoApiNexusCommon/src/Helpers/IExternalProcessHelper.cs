/*
 * Runs external executables and returns an ExternalProcessResult; RunExternalProcess hides the
 * window unless another style is passed.
 */
using System.Diagnostics;

namespace GalraNo.Api.Nexus.Common.Helpers
{
    public interface IExternalProcessHelper
    {
        ExternalProcessResult InstallExternalApplication(string executableName, string arguments);
        ExternalProcessResult RunExternalProcess(string fileName, string arguments, ProcessWindowStyle processWindowStyle = ProcessWindowStyle.Hidden);
    }
}
