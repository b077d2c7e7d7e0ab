/*
 * Changes a Windows service's start type by running sc.exe, because ServiceController's StartType
 * cannot be set. ChangeStartMode maps the enum to sc's keyword, runs the tool without a window and
 * collects its output. It throws with that output when the exit code is not zero.
 */
using System;
using System.Diagnostics;
using System.ServiceProcess;

namespace GalraNo.Api.Nexus.ServiceManager.Engine
{
    public static class ServiceHelper
    {
        /// <summary>
        /// Sets a service's start type through "sc.exe config", which the service control manager
        /// applies at once.
        /// </summary>
        public static void ChangeStartMode(ServiceController serviceController, ServiceStartMode startMode)
        {
            // sc uses its own words: Automatic becomes "auto" and Manual becomes "demand". Any
            // value outside these five throws before a process starts.
            var start = startMode switch
            {
                ServiceStartMode.Boot => "boot",
                ServiceStartMode.System => "system",
                ServiceStartMode.Automatic => "auto",
                ServiceStartMode.Manual => "demand",
                ServiceStartMode.Disabled => "disabled",
                _ => throw new ArgumentOutOfRangeException(nameof(startMode))
            };

            using (var process = new Process())
            {
                process.StartInfo.FileName = "sc.exe";
                // Each ArgumentList item is quoted separately. "start=" and its value must be
                // separate arguments, which gives: sc config Name start= auto.
                process.StartInfo.ArgumentList.Add("config");
                process.StartInfo.ArgumentList.Add(serviceController.ServiceName);
                process.StartInfo.ArgumentList.Add("start=");
                process.StartInfo.ArgumentList.Add(start);
                process.StartInfo.CreateNoWindow = true;
                process.StartInfo.UseShellExecute = false;
                process.StartInfo.RedirectStandardError = true;
                process.StartInfo.RedirectStandardOutput = true;
                process.Start();
                // The output is read before WaitForExit, so the wait cannot hang on a full pipe
                // that sc is still writing to.
                var output = process.StandardOutput.ReadToEnd();
                var error = process.StandardError.ReadToEnd();
                process.WaitForExit();

                if (process.ExitCode != 0)
                {
                    throw new Exception($"Could not set the start type of {serviceController.ServiceName}. Output:{output}. Error:{error}");
                }
            }
        }
    }
}
