/*
 * Undoes an installation. It can remove a service through sc.exe delete or the service
 * executable's uninstall command, run any uninstall command through DeleteService, end processes
 * by name, and empty an install folder while keeping its log folders. The process-running methods
 * capture both streams, kill the process after 3 minutes, and judge the result by output text
 * rather than exit code.
 */
using GalraNo.Api.Common.Logger;
using System;
using System.Diagnostics;
using System.IO;
using System.ServiceProcess;

namespace GalraNo.Api.Nexus.Common.Installation.Engines
{
    public class UninstallEngine : IUninstallEngine
    {
        private readonly ILogger _logger;

        public UninstallEngine(ILogger logger)
        {
            _logger = logger;
        }

        /// <summary>
        /// Runs any uninstall command for up to 180000 ms (3 minutes), then kills it. It throws on
        /// stderr text, on "exception" in stdout, or on a timeout when stdout lacks "successfully".
        /// </summary>
        public void DeleteService(string fileName, string arguments)
        {
            string output;
            string serviceOutputError;
            bool isSuccessful;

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

                var outputTask = process.StandardOutput.ReadToEndAsync();
                var errorTask = process.StandardError.ReadToEndAsync();

                isSuccessful = process.WaitForExit(180000);
                if (!isSuccessful)
                    process.Kill();
                output = outputTask.Result;
                serviceOutputError = errorTask.Result;
            }

            if (!string.IsNullOrWhiteSpace(serviceOutputError))
                _logger.Error("Error on Delete: " + serviceOutputError);

            _logger.Debug("Output on Delete: " + output);

            if (!string.IsNullOrWhiteSpace(serviceOutputError) ||
                output.ToLower().Contains("exception") ||
                (!isSuccessful && !output.ToLower().Contains("successfully")))
                throw new Exception("Output:" + output + ". Error:" + serviceOutputError);

            _logger.Debug($"No errors found during the uninstall of {fileName}");
        }

        /// <summary>
        /// When isTopShelf is set, servicePath is launched with "uninstall -servicename"; otherwise
        /// sc.exe runs "delete". Quotes are removed from the name, but additionalArguments is
        /// appended as given.
        /// </summary>
        public void UninstallService(string serviceName, string servicePath, bool isTopShelf, string additionalArguments = "")
        {
            using (var process = new Process())
            {
                string arguments;
                if (isTopShelf)
                {
                    arguments = $" uninstall -servicename \"{StripQuotes(serviceName)}\"";
                }
                else
                {
                    arguments = $"delete \"{StripQuotes(serviceName)}\"";
                }

                if (!string.IsNullOrWhiteSpace(additionalArguments))
                    arguments = arguments + " " + additionalArguments;

                process.StartInfo.Arguments = arguments;
                process.StartInfo.CreateNoWindow = true;
                process.StartInfo.FileName = isTopShelf ? servicePath : "sc.exe";
                process.StartInfo.UseShellExecute = false;
                process.StartInfo.RedirectStandardError = true;
                process.StartInfo.RedirectStandardOutput = true;

                process.Start();
                var outputTask = process.StandardOutput.ReadToEndAsync();
                var errorTask = process.StandardError.ReadToEndAsync();

                // A process still running after the wait is killed, but a timeout does not fail
                // this method. Only the output check below can.
                if (!process.WaitForExit(180000))
                    process.Kill();

                string output = outputTask.Result;
                string error = errorTask.Result;
                if (!string.IsNullOrWhiteSpace(error))
                    _logger.Error("Error on Uninstall: " + error);

                _logger.Debug("Output on uninstall: " + output);

                // Unlike DeleteService, this test is case-sensitive, and stderr text alone is only
                // logged. Only "Exception" in either stream throws.
                if (error.Contains("Exception") || output.Contains("Exception"))
                    throw new Exception("Output: " + output + ".Error:" + error);
            }
        }

        /// <summary>
        /// Keeps the folder itself and any top-level subfolder named LogFiles or logs (any case),
        /// with its contents. Every other subfolder is deleted recursively, along with every
        /// top-level file. A "logs" folder nested deeper is deleted along with its parent.
        /// </summary>
        public void CleanUpDirectory(string path)
        {
            var directory = new DirectoryInfo(path);

            // Runs first because deleting a read-only file throws. It also resets attributes
            // inside the log folders that are kept.
            SetAttributesNormal(directory);

            foreach (var childDirectory in directory.GetDirectories())
            {
                if (
                    string.Equals(childDirectory.Name, "LogFiles", StringComparison.InvariantCultureIgnoreCase) ||
                    string.Equals(childDirectory.Name, "logs", StringComparison.InvariantCultureIgnoreCase))
                {
                    continue;
                }

                childDirectory.Delete(true);
            }

            foreach (var file in directory.GetFiles())
            {
                file.Delete();
            }
        }

        public void KillProcess(string processName)
        {
            // An empty or whitespace name returns without doing anything.
            if (string.IsNullOrWhiteSpace(processName)) return;

            // Matches the process name without ".exe". Every match is killed, with no wait for it
            // to exit.
            var proceses = Process.GetProcessesByName(processName);

            foreach (var process in proceses)
            {
                process.Kill();
            }
        }

        /// <summary>
        /// Recurses depth-first and changes only file attributes. The attributes of the folders
        /// themselves stay as they are.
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

        /// <summary>
        /// Returns null for null input.
        /// </summary>
        private static string StripQuotes(string value)
        {
            return value?.Replace("\"", string.Empty);
        }
    }
}
