/*
 * Opens a file through the operating system shell, so non-executables launch in their associated
 * application.
 */
using System.Diagnostics;

namespace GalraNo.Api.Nexus.ServiceManager.Common.Providers
{
    public class ProcessProvider : IProcessProvider
    {
        public void StartProcess(string filePath)
        {
            Process.Start(new ProcessStartInfo { UseShellExecute = true, FileName = filePath });
        }
    }
}
