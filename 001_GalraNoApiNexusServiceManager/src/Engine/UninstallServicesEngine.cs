/*
 * Removes installed services and their files. UninstallService runs either the service's own
 * executable with uninstall -servicename arguments or sc.exe delete, while DeleteService runs any
 * given command. Both capture stdout and stderr, wait up to three minutes, kill the process on
 * timeout and throw when the output signals failure. CleanUpDirectory and KillProcess clear an
 * install folder and stop running processes by name.
 */
using System;
using System.Diagnostics;
using System.IO;
using GalraNo.Api.Nexus.ServiceManager.Common;

namespace GalraNo.Api.Nexus.ServiceManager.Engine
{
    public class UninstallServicesEngine : IUninstallServicesEngine
    {
        private readonly ILogger _logger;

        public UninstallServicesEngine(ILogger logger)
        {
            _logger = logger;
        }

        public void DeleteService(string fileName, string arguments)
        {
            string output, error; bool isFinished;
            using (var process = new Process())
            {
                _logger.Debug("Delete Service FileName: " + fileName);
                _logger.Debug("Delete Service Arguments: " + arguments);
                process.StartInfo.Arguments = arguments;
                process.StartInfo.CreateNoWindow = true;
                process.StartInfo.FileName = fileName;
                process.StartInfo.UseShellExecute = false;
                process.StartInfo.RedirectStandardError = true;
                process.StartInfo.RedirectStandardOutput = true;
                process.Start();
                // Both streams are read while the process runs, so a process that fills the
                // redirected pipes does not block.
                var readOutput = process.StandardOutput.ReadToEndAsync();
                var readError = process.StandardError.ReadToEndAsync();
                // Do not wait forever for a process to exit, wait for 3 minutes.
                isFinished = process.WaitForExit(180000);
                // The process is killed on timeout, but the run still goes through the checks
                // below, where a timeout counts as failure only when the output lacks
                // "successfully".
                if (!isFinished)
                {
                    process.Kill();
                }

                // Blocks until each stream has been read to its end.
                output = readOutput.Result;
                error = readError.Result;
            }

            if (!string.IsNullOrWhiteSpace(error))
            {
                _logger.Error("Error on Delete: " + error);
            }

            _logger.Debug("Output on Delete: " + output);
            // Fails on any stderr text, on "exception" anywhere in the output ignoring case, or on
            // a timeout whose output lacks "successfully". Because && binds tighter than ||, a run
            // that timed out but printed "successfully" passes.
            if (!string.IsNullOrWhiteSpace(error) || output.ToLower().Contains("exception") || !isFinished && !output.ToLower().Contains("successfully"))
            {
                throw new Exception("Output:" + output + ". Error:" + error);
            }

            _logger.Debug("No errors found during the uninstall of " + fileName);
        }

        /// <summary>
        /// For example, serviceName My Svc with isTopShelf false and additionalArguments /x runs
        /// sc.exe delete "My Svc" /x. With isTopShelf true it runs servicePath with uninstall
        /// -servicename "My Svc" /x.
        /// </summary>
        public void UninstallService(string serviceName, string servicePath, bool isTopShelf, string additionalArguments = "")
        {
            using (var process = new Process())
            {
                // Quotes are removed so the name cannot end the quoted argument early; a null name
                // yields empty quotes.
                var safeServiceName = serviceName?.Replace("\"", string.Empty);
                var topShelfArguments = " uninstall -servicename \"" + safeServiceName + "\"";
                var scDeleteArguments = "delete \"" + safeServiceName + "\"";
                var argumentsPrefix = isTopShelf ? topShelfArguments : scDeleteArguments;
                var arguments = argumentsPrefix + (string.IsNullOrWhiteSpace(additionalArguments) ? "" : " " + additionalArguments);
                process.StartInfo.Arguments = arguments;
                process.StartInfo.CreateNoWindow = true;
                process.StartInfo.FileName = isTopShelf ? servicePath : "sc.exe";
                process.StartInfo.UseShellExecute = false;
                process.StartInfo.RedirectStandardError = true;
                process.StartInfo.RedirectStandardOutput = true;
                process.Start();
                var readOutput = process.StandardOutput.ReadToEndAsync();
                var readError = process.StandardError.ReadToEndAsync();
                // Do not wait forever for a process to exit, wait for 3 minutes.
                if (!process.WaitForExit(180000))
                {
                    process.Kill();
                }

                string output = readOutput.Result;
                string error = readError.Result;
                if (!string.IsNullOrWhiteSpace(error))
                {
                    _logger.Error("Error on Uninstall: " + error);
                }

                _logger.Debug("Output on uninstall: " + output);
                // Only a case-sensitive "Exception" in either stream fails the call. Other stderr
                // text is logged but tolerated, and a timeout alone does not throw.
                if (error.Contains("Exception") || output.Contains("Exception"))
                {
                    throw new Exception("Output: " + output + ".Error:" + error);
                }
            }
        }

        /// <summary>
        /// Empties the folder but keeps the folder itself and its top-level LogFiles and logs
        /// subfolders, whose names are compared ignoring case. Attributes are reset everywhere
        /// first so read-only files can be deleted.
        /// </summary>
        public void CleanUpDirectory(string path)
        {
            var directory = new DirectoryInfo(path);
            SetAttributesNormal(directory);
            foreach (System.IO.DirectoryInfo subDirectory in directory.GetDirectories())
            {
                if (string.Equals(subDirectory.Name, "LogFiles", StringComparison.InvariantCultureIgnoreCase) || string.Equals(subDirectory.Name, "logs", StringComparison.InvariantCultureIgnoreCase))
                {
                    continue;
                }

                subDirectory.Delete(true);
            }

            var files = directory.GetFiles();
            foreach (var file in files)
            {
                file.Delete();
            }
        }

        /// <summary>
        /// Kills every running process with that name, given without the .exe extension; a blank
        /// name does nothing. Each Process object is disposed after its kill.
        /// </summary>
        public void KillProcess(string processName)
        {
            if (string.IsNullOrWhiteSpace(processName))
            {
                return;
            }

            var processesByName = Process.GetProcessesByName(processName);
            foreach (var process in processesByName)
            {
                using (process)
                {
                    process.Kill();
                }
            }
        }

        /// <summary>
        /// Recurses depth-first and resets only file attributes, including files under the log
        /// folders that CleanUpDirectory keeps. Directory attributes are left as they are.
        /// </summary>
        private static void SetAttributesNormal(DirectoryInfo directory)
        {
            foreach (var subDirectory in directory.GetDirectories())
            {
                SetAttributesNormal(subDirectory);
            }
            foreach (var file in directory.GetFiles())
            {
                file.Attributes = FileAttributes.Normal;
            }
        }
    }
}
